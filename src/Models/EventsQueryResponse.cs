using System.Collections.Generic;

namespace Ixdalin.Events.Api.Models
{
    public class EventsQueryResponse
    {
        public IReadOnlyList<AmsEvent> Events { get; set; } = new List<AmsEvent>();

        /// <summary>
        /// The encoded cursor of the next page, or null when there is none.
        /// </summary>
        public string NextCursor { get; set; }
    }
}
