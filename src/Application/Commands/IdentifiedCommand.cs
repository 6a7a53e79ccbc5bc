/*
 * Wraps a command with a Guid so a handler can recognise repeated sends of the same request by id.
 */
using MediatR;
using System;
using System.ComponentModel.DataAnnotations;

namespace Ixdalin.Events.Api.Application.Commands
{
    internal class IdentifiedCommand<TCommand, TResponse> : IRequest<TResponse>
        where TCommand : IRequest<TResponse>
    {
        public TCommand Command { get; }
        public Guid Id { get; }

        public IdentifiedCommand(TCommand command, Guid id)
        {
            // Rejects a null command up front, so handlers can read Command without checking it.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            Command = command;
            Id = id;
        }
    }
}
