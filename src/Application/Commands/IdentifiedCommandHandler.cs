using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Events.Infrastructure.Idempotency;
using MediatR;

namespace Ixdalin.Events.Api.Application.Commands
{
    internal class IdentifiedCommandHandler<TCommand, TResponse> : IRequestHandler<IdentifiedCommand<TCommand, TResponse>, TResponse>
       where TCommand : IRequest<TResponse>
    {
        private readonly IMediator _mediator;
        private readonly IRequestManager _requestManager;

        public IdentifiedCommandHandler(IMediator mediator, IRequestManager requestManager)
        {
            _mediator = mediator;
            _requestManager = requestManager;
        }

        /// <summary>
        /// Result returned for a repeated id; default here, overridable per response type.
        /// </summary>
        protected virtual TResponse CreateResultForDuplicateRequest()
        {
            return default;
        }

        public async Task<TResponse> Handle(IdentifiedCommand<TCommand, TResponse> message, CancellationToken cancellationToken)
        {
            // Check and create are two separate awaits, so two concurrent requests with the same
            // id can both pass the check.
            var alreadyExists = await _requestManager.ExistAsync(message.Id);
            if (alreadyExists)
            {
                return CreateResultForDuplicateRequest();
            }
            else
            {
                // Create request of type command with given id
                await _requestManager.CreateRequestForCommandAsync<TCommand>(message.Id);

                try
                {
                    // Send inner command to MediatR pipeline for handling
                    return await _mediator.Send(message.Command, cancellationToken);
                }
                catch
                {
                    // The id is released, so the command is handled when it is sent again, and the
                    // failure goes on to the caller.
                    await _requestManager.DeleteRequestAsync(message.Id);
                    throw;
                }
            }
        }
    }
}
