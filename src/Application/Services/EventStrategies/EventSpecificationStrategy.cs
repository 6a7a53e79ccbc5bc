using System;
using AutoMapper;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using MediatR;

namespace Ixdalin.Events.Api.Application.Services.EventStrategies
{
    /// <summary>
    /// Takes the event specification of a publish-event command into the pipeline the way
    /// AcsEventStrategy takes an ACS event.
    /// </summary>
    internal class EventSpecificationStrategy : AcsEventStrategy
    {
        public EventSpecificationStrategy(IMediator mediator, IMapper mapper)
            : base(mediator, mapper)
        {
        }

        public override bool CanProcess(Type eventType) => typeof(IPublishEventCommand).IsAssignableFrom(eventType);
    }
}
