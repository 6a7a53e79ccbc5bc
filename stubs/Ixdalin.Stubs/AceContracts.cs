// Stand-in for the ACE contracts package: the event message that the ACE system publishes.
using System;
using System.Collections.Generic;

namespace Ixdalin.Ace.Contracts
{
    public class AcsEvent
    {
        public Guid EventId { get; set; }
        public long Offset { get; set; }
        public string EventTypeId { get; set; }
        public string DeviceId { get; set; }
        public string CredentialHolderId { get; set; }
        public string CredentialId { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
