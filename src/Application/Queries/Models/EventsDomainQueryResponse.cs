using System.Collections.Generic;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;

namespace Ixdalin.Events.Api.Application.Queries.Models
{
    /// <summary>
    /// Events domain query response.
    /// </summary>
    internal class EventsDomainQueryResponse : DomainPagedResponse
    {
        /// <summary>
        /// Gets or sets the page result.
        /// </summary>
        /// <value>
        /// The page result.
        /// </value>
        public IReadOnlyList<AmsEvent> Events { get; set; } = new List<AmsEvent>();
    }
}
