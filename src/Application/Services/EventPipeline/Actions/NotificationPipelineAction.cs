/*
 * A pipeline step that hands the event to the publisher service and never sets Stopped.
 */
using System.Threading.Tasks;
using Ixdalin.Events.Api.Application.Services.EventPublisher;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline.Actions
{
    /// <summary>
    /// Publishes the event on the bus.
    /// </summary>
    internal class NotificationPipelineAction : IPipelineAction
    {
        private readonly IEventPublisherService _publisher;

        public NotificationPipelineAction(IEventPublisherService publisher)
        {
            _publisher = publisher;
        }

        /// <summary>
        /// The pipeline passes context.Event as ev, so the event is published with any changes made
        /// by earlier steps.
        /// </summary>
        public Task ProcessAsync(EventProcessingContext context, AmsEvent ev) => _publisher.PublishAsync(ev);
    }
}
