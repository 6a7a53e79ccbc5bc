/*
 * Handles an AddEventCommand by building a domain AmsEvent from the command's fields and handing
 * it to the event pipeline service, whose DomainResponse becomes the command's result. Most of the
 * command's fields become arguments to the event factory. The IgnorePersist flag does not; it only
 * shapes the processing context passed alongside the event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Events.Api.Application.Services.EventPipeline;
using Ixdalin.Events.Domain;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;
using MediatR;

namespace Ixdalin.Events.Api.Application.Commands
{
    internal class AddEventCommandHandler : IRequestHandler<AddEventCommand, DomainResponse>
    {
        private readonly IEventPipelineService _eventPipeline;
        public AddEventCommandHandler(IEventPipelineService eventPipeline)
        {
            // Fails at construction when no pipeline is injected, so Handle can use it without a
            // null check.
            _eventPipeline = eventPipeline ?? throw new ArgumentNullException(nameof(eventPipeline));
        }

        public Task<DomainResponse> Handle(AddEventCommand request, CancellationToken cancellationToken)
        {
            // Arguments are passed by position, so their order must match the factory's parameter
            // order. Several are strings of the same type, so a mismatch would still compile.
            var amsEvent =
            AmsEvent.NewEvent(request.EventGuid,
                              request.ExternId,
                              request.DomainId,
                              request.EventTypeId,
                              request.DeviceId,
                              request.DeviceName,
                              request.DeviceClientId,
                              request.PersonId,
                              request.PersonLastName,
                              request.PersonFirstName,
                              request.PersonNo,
                              request.PersonClientId,
                              request.CredentialId,
                              request.CredentialNo,
                              request.CredentialClientId,
                              request.UserName,
                              request.WorkstationName,
                              request.AreaId,
                              request.AreaName,
                              request.AreaClientId,
                              request.MessageText,
                              request.CreationTime,
                              request.Properties);

            // Inverts the command flag: IgnorePersist false gives DoPersist true, so persistence
            // is on by default.
            var context = new EventProcessingContext
            {
                DoPersist = !request.IgnorePersist
            };

            // Returns the pipeline's task directly rather than awaiting it, so its result or
            // exception reaches the caller through that task.
            return _eventPipeline.ProcessAsync(amsEvent, context);
        }
    }
}
