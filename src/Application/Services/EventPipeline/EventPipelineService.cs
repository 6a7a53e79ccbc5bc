/*
 * Runs an event through the registered pipeline actions in order. Each action reads, and may
 * replace, context.Event, and processing halts at the first action that sets Stopped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline
{
    internal class EventPipelineService : IEventPipelineService
    {
        private readonly IPipelineAction[] _actions;

        /// <summary>
        /// The actions run in registration order until one stops the event.
        /// </summary>
        public EventPipelineService(IEnumerable<IPipelineAction> actions)
        {
            // Copied once, so every call runs the same actions in the same order.
            _actions = actions.ToArray();
        }

        public async Task<DomainResponse> ProcessAsync(AmsEvent ev, EventProcessingContext context = null)
        {
            // A caller may pass its own context, for example one with DoPersist set. The event is
            // written into it either way.
            context ??= new EventProcessingContext();
            context.Event = ev;
            foreach (var action in _actions)
            {
                await action.ProcessAsync(context, context.Event);
                if (context.Stopped)
                {
                    break;
                }
            }

            // The response carries no data, and a stopped event gets the same response.
            return new DomainResponse();
        }
    }
}
