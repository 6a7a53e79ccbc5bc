/*
 * A pipeline step that offers the current event to every registered transformer. Each result feeds
 * the next transformer's check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline.Actions
{
    /// <summary>
    /// Each registered transformer that can transform the event transforms it, in turn.
    /// </summary>
    internal class TransformationPipelineAction : IPipelineAction
    {
        private readonly IEnumerable<IEventTransformer> _transformers;

        public TransformationPipelineAction(IEnumerable<IEventTransformer> transformers)
        {
            _transformers = transformers;
        }

        public async Task ProcessAsync(EventProcessingContext context, AmsEvent ev)
        {
            // Works on context.Event rather than ev, so each transformer sees the output of the
            // one before it. If the first changes the event, the second's CanTransform judges the
            // changed event. This step never sets Stopped.
            foreach (var transformer in _transformers)
            {
                if (transformer.CanTransform(context.Event))
                {
                    context.Event = await transformer.TransformAsync(context.Event);
                }
            }
        }
    }
}
