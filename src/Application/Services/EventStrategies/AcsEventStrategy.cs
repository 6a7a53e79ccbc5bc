using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Ace.Contracts;
using Ixdalin.Events.Api.Application.Commands;
using Ixdalin.Events.Domain.Models;
using MediatR;

namespace Ixdalin.Events.Api.Application.Services.EventStrategies
{
    /// <summary>
    /// Takes an ACS event into the pipeline as an AddEventCommand, keyed by the event's id so that
    /// a repeated event is turned away.
    /// </summary>
    internal class AcsEventStrategy : IEventProcessingStrategy
    {
        private readonly IMediator _mediator;
        private readonly IMapper _mapper;

        public AcsEventStrategy(IMediator mediator, IMapper mapper)
        {
            _mediator = mediator;
            _mapper = mapper;
        }

        public virtual bool CanProcess(Type eventType) => typeof(AcsEvent).IsAssignableFrom(eventType);

        public Task ProcessAsync<T>(T acsEvent)
        {
            var command = _mapper.Map<AddEventCommand>(acsEvent);
            return _mediator.Send(new IdentifiedCommand<AddEventCommand, DomainResponse>(command, command.EventGuid));
        }
    }
}
