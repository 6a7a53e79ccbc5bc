using System;
using System.Collections.Generic;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;

namespace Ixdalin.Events.Api.Application.Queries.Models
{
    /// <summary>
    /// Basic events domain query.
    /// </summary>
    internal class EventsDomainBasicQuery : DomainPagedQuery
    {
        /// <summary>
        /// Gets or sets a list of device ids.
        /// </summary>
        /// <value>
        /// The device ids.
        /// </value>
        public IReadOnlyList<string> DeviceIds { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the credential holder id (person id).
        /// </summary>
        /// <value>
        /// The credential holder id.
        /// </value>
        public string CredentialHolderId { get; set; }

        /// <summary>
        /// Gets or sets the credential id (card #, guard tour etc).
        /// </summary>
        /// <value>
        /// The credential id.
        /// </value>
        public string CredentialId { get; set; }

        /// <summary>
        /// Gets or sets the created from date time
        /// Only show events created after this timepoint.
        /// </summary>
        /// <value>
        /// The created from.
        /// </value>
        public DateTimeOffset? CreatedFrom { get; set; }

        /// <summary>
        /// Gets or sets the created until date time
        /// Only show events created before this timepoint.
        /// </summary>
        /// <value>
        /// The created until.
        /// </value>
        public DateTimeOffset? CreatedUntil { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [filter integration].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [filter integration]; otherwise, <c>false</c>.
        /// </value>
        public bool FilterIntegration { get; set; }
    }
}
