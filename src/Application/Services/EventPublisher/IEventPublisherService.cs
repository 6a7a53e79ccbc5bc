/*
 * Declares asynchronous publishing of a single event with no result returned.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.MessageBroker.Contracts;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Services.EventPublisher
{
    public interface IEventPublisherService
    {
        Task PublishAsync(AmsEvent ev);
    }
}
