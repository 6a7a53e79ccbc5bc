using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Events.Api.Application.Services.EventTypes;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline.Actions
{
    /// <summary>
    /// Stops an ACE event whose type is not among the ACE event types. The types are asked for
    /// once and kept.
    /// </summary>
    internal class AceEventFilterPipelineAction : IPipelineAction
    {
        private readonly IEventTypesService _eventTypesService;
        private HashSet<string> _aceEventTypeIds;

        public AceEventFilterPipelineAction(IEventTypesService eventTypesService)
        {
            _eventTypesService = eventTypesService;
        }

        public async Task ProcessAsync(EventProcessingContext context, AmsEvent ev)
        {
            if (ev.DomainId != "ACE")
            {
                return;
            }

            _aceEventTypeIds ??= (await _eventTypesService.GetAceEventTypeIdsAsync()).ToHashSet();
            context.Stopped = !_aceEventTypeIds.Contains(ev.EventTypeId);
        }
    }
}
