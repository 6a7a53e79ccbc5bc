using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;

namespace Ixdalin.Events.Domain.Models
{
    /// <summary>
    /// State shared by the pipeline actions while one event is processed.
    /// </summary>
    public class EventProcessingContext
    {
        public bool DoPersist { get; set; } = true;

        /// <summary>
        /// The event as the actions so far have left it.
        /// </summary>
        public AmsEvent Event { get; set; }

        /// <summary>
        /// Set by an action to stop the event from going further down the pipeline.
        /// </summary>
        public bool Stopped { get; set; }
    }
}
