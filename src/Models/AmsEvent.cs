/*
 * A plain settable data shape for one event with no behaviour of its own. The times keep their
 * offset, and only LoggedTime and ExpirationTime may be null.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.Events.Api.Models
{
    /// <summary>
    /// An event as the service's interface shows it.
    /// </summary>
    public class AmsEvent
    {
        public Guid EventGuid { get; set; }
        public string DomainId { get; set; }
        public string EventTypeId { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public DateTimeOffset? LoggedTime { get; set; }
        public DateTimeOffset? ExpirationTime { get; set; }
        public string DisplayText { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string CredentialHolderId { get; set; }
        public string CredentialHolderFirstName { get; set; }
        public string CredentialHolderLastName { get; set; }
        public string CredentialHolderNo { get; set; }
        public string CredentialId { get; set; }
        public string CredentialNo { get; set; }
        public string AreaId { get; set; }
        public string AreaName { get; set; }
        public string UserName { get; set; }
        public string WorkstationName { get; set; }
        /// <summary>
        /// This is a string-to-string map, unlike the list of AmsEventProperty that EventsDatabase
        /// writes as JSON, and nothing here converts between the two. It has no initial value, so
        /// it stays null until set.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }
    }
}
