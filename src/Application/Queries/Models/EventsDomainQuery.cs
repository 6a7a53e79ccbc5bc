using System.Collections.Generic;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Queries.Models
{
    /// <summary>
    /// Events query
    /// </summary>
    internal class EventsDomainQuery : DomainPagedQuery
    {
        /// <summary>
        /// Gets or sets a list of device ids.
        /// </summary>
        /// <value>
        /// The device ids.
        /// </value>
        public IReadOnlyList<string> DeviceIds { get; set; }

        /// <summary>
        /// Gets or sets the event type ids.
        /// </summary>
        /// <value>
        /// The event type ids.
        /// </value>
        public IReadOnlyList<string> EventTypeIds { get; set; }

        /// <summary>
        /// Gets or sets the event guids.
        /// </summary>
        /// <value>
        /// The event guids.
        /// </value>
        public IReadOnlyList<System.Guid> EventGuids { get; set; }

        /// <summary>
        /// Gets or sets the event numbers.
        /// </summary>
        /// <value>
        /// The event numbers.
        /// </value>
        public IReadOnlyList<long> EventNumbers { get; set; }

        /// <summary>
        /// Gets or sets the from date time.
        /// Only show events from this timepoint.
        /// </summary>
        /// <value>
        /// From date time.
        /// </value>
        public System.DateTimeOffset? FromDateTime { get; set; }

        /// <summary>
        /// Gets or sets the until date time.
        /// Only show events until this timepoint.
        /// </summary>
        /// <value>
        /// Until date time.
        /// </value>
        public System.DateTimeOffset? UntilDateTime { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        public string Firstname { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        public string Lastname { get; set; }

        /// <summary>
        /// Gets or sets the person no.
        /// </summary>
        /// <value>
        /// The person no.
        /// </value>
        public string PersonNo { get; set; }

        /// <summary>
        /// Gets or sets the card no.
        /// </summary>
        /// <value>
        /// The card no.
        /// </value>
        public string CardNo { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the name of the area.
        /// </summary>
        /// <value>
        /// The name of the area.
        /// </value>
        public string AreaName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [time slot mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [time slot mode]; otherwise, <c>false</c>.
        /// </value>
        public bool TimeSlotMode { get; set; }
    }
}
