/*
 * Declares asynchronous processing of one event into a DomainResponse. The context argument may be
 * left out, and then it is null.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using System.Threading.Tasks;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline
{
    public interface IEventPipelineService
    {
        Task<DomainResponse> ProcessAsync(AmsEvent ev, EventProcessingContext context = null);
    }
}
