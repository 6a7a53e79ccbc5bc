using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using MassTransit;
using AmsEventContract = Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent;

namespace Ixdalin.Events.Api.Application.Services.EventPublisher
{
    internal class EventPublisherService : IEventPublisherService
    {
        private readonly IMapper _mapper;
        private readonly IBus _bus;

        public EventPublisherService(IMapper mapper, IBus bus)
        {
            _mapper = mapper;
            _bus = bus;
        }

        /// <summary>
        /// The domain event goes out as the API model mapped to the contract.
        /// </summary>
        public Task PublishAsync(AmsEvent ev) =>
            _bus.Publish(_mapper.Map<AmsEventContract>(_mapper.Map<Models.AmsEvent>(ev)));
    }
}
