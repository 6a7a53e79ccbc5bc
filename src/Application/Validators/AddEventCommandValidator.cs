/*
 * Rejects an add-event command that has an empty event GUID, an empty domain or type identifier,
 * null properties or a null extern identifier, each failure with its own message.
 */
using Ixdalin.Events.Api.Application.Commands;
using FluentValidation;
using System;

namespace Ixdalin.Events.Api.Application.Validators
{
    internal class AddEventCommandValidator : AbstractValidator<AddEventCommand>
    {
        public AddEventCommandValidator()
        {
            RuleFor(command => command.EventGuid).NotEqual(Guid.Empty)
                .WithMessage("Event identifier cannot be empty");
            // NotEmpty rejects null, empty strings and default values, not only null.
            RuleFor(command => command.DomainId).NotEmpty()
                .WithMessage("Event domain identifier cannot be empty");
            RuleFor(command => command.EventTypeId).NotEmpty()
                .WithMessage("Event type identifier cannot be empty");
            RuleFor(command => command.Properties).NotNull()
                .WithMessage("Event properties cannot be null");
            // Unlike the NotEmpty rules above, only null fails here, so an empty extern identifier
            // is accepted.
            RuleFor(command => command.ExternId).NotNull()
                .WithMessage("Event extern identifier must be specified");
        }
    }
}
