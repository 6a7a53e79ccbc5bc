/*
 * Lets a caller first ask whether an event can be transformed, then get the transformed event
 * asynchronously.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline
{
    public interface IEventTransformer
    {
        bool CanTransform(AmsEvent ev);
        Task<AmsEvent> TransformAsync(AmsEvent ev);
    }
}
