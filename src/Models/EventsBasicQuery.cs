using System;
using System.Collections.Generic;

namespace Ixdalin.Events.Api.Models
{
    /// <summary>
    /// A paged query of events by device, credential holder, credential and creation time.
    /// </summary>
    public class EventsBasicQuery
    {
        public string Cursor { get; set; }
        public int Limit { get; set; }
        public IReadOnlyList<string> DeviceIds { get; set; }
        public string CredentialHolderId { get; set; }
        public string CredentialId { get; set; }
        public DateTimeOffset? CreatedFrom { get; set; }
        public DateTimeOffset? CreatedUntil { get; set; }
        public bool FilterIntegration { get; set; }
    }
}
