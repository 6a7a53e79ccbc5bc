/*
 * Runs every registered FluentValidation validator for the request before it reaches its handler.
 * If any validator reports a failure, all failures are gathered into one domain exception;
 * otherwise the request moves on to the next step of the MediatR pipeline.
 */
using Ixdalin.Events.Domain.Exceptions;
using FluentValidation;
using MediatR;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Behaviors
{
    internal class ValidatorBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly IValidator<TRequest>[] _validators;

        public ValidatorBehavior(IValidator<TRequest>[] validators)
        {
            _validators = validators;
        }

        public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next)
        {
            // Collects errors from all validators, not just the first one that fails, and drops
            // null entries. When no validators are registered for a request type, the list is
            // empty and the request passes straight through.
            var failures = _validators
                .Select(v => v.Validate(request))
                .SelectMany(result => result.Errors)
                .Where(error => error != null)
                .ToList<FluentValidation.Results.ValidationFailure>();

            if (failures.Count > 0)
            {
                // Throwing here means next() is never called, so the handler does not run. The
                // validation failures are kept in the inner ValidationException.
                throw new EventsDomainException(
                    $"Command Validation Errors for type {typeof(TRequest).Name}",
                    new ValidationException("Validation exception", failures));
            }

            return next();
        }
    }
}
