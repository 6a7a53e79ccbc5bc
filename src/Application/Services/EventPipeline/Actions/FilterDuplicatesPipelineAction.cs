/*
 * A pipeline step that looks the event's guid up in the store and stops the event when it is
 * found.
 */
using System.Threading.Tasks;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline.Actions
{
    /// <summary>
    /// Stops an event that is already stored.
    /// </summary>
    internal class FilterDuplicatesPipelineAction : IPipelineAction
    {
        private readonly IEventRepository _repository;

        public FilterDuplicatesPipelineAction(IEventRepository repository)
        {
            _repository = repository;
        }

        public async Task ProcessAsync(EventProcessingContext context, AmsEvent ev)
        {
            // Stopped is assigned rather than combined, so it reflects only this lookup.
            context.Stopped = await _repository.ExistsAsync(ev.EventGuid);
        }
    }
}
