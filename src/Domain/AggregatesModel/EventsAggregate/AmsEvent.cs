/*
 * Holds one stored event. Person, credential, area and Text have public setters and can change
 * after creation. Identity, device, user and time fields, along with the property list, are set
 * only inside the class. Code outside the class builds a new event through NewEvent, which copies
 * each argument and turns the property dictionary into a list of key/value pairs. Clone gives a
 * copy whose property list can change without touching the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Events.Domain.AggregatesModel.EventsAggregate
{
    /// <summary>
    /// An access-control event as the service stores it. EventNo and InsertTime are given by the
    /// store.
    /// </summary>
    public class AmsEvent : ICloneable
    {
        public long EventNo { get; private set; }
        public Guid EventGuid { get; private set; }
        public string ExternId { get; private set; }
        public string DomainId { get; private set; }
        public string EventTypeId { get; private set; }
        public string DeviceId { get; private set; }
        public string DeviceName { get; private set; }
        public string DeviceClientId { get; private set; }
        public string PersonId { get; set; }
        public string PersonLastName { get; set; }
        public string PersonFirstName { get; set; }
        public string PersonNo { get; set; }
        public string PersonClientId { get; set; }
        public string CredentialId { get; set; }
        public string CredentialNo { get; set; }
        public string CredentialClientId { get; set; }
        public string UserName { get; private set; }
        public string WorkstationName { get; private set; }
        public string AreaId { get; set; }
        public string AreaName { get; set; }
        public string AreaClientId { get; set; }
        public string Text { get; set; }
        public DateTimeOffset CreationTime { get; private set; }
        public DateTimeOffset? InsertTime { get; private set; }
        /// <summary>
        /// Starts empty, so an instance made by the constructor alone has a non-null list.
        /// </summary>
        public IList<AmsEventProperty> Properties { get; private set; } = new List<AmsEventProperty>();

        private AmsEvent()
        {
        }

        /// <summary>
        /// properties must not be null, since Select is called on it. Being a dictionary, it holds
        /// each key once, so the list has no duplicate keys. EventNo stays at 0 and InsertTime at
        /// null.
        /// </summary>
        public static AmsEvent NewEvent(Guid eventGuid, string externId, string domainId, string eventTypeId,
            string deviceId, string deviceName, string deviceClientId, string personId, string personLastName,
            string personFirstName, string personNo, string personClientId, string credentialId,
            string credentialNo, string credentialClientId, string userName, string workstationName,
            string areaId, string areaName, string areaClientId, string text, DateTimeOffset creationTime,
            IDictionary<string, string> properties)
        {
            return new AmsEvent
            {
                EventGuid = eventGuid,
                ExternId = externId,
                DomainId = domainId,
                EventTypeId = eventTypeId,
                DeviceId = deviceId,
                DeviceName = deviceName,
                DeviceClientId = deviceClientId,
                PersonId = personId,
                PersonLastName = personLastName,
                PersonFirstName = personFirstName,
                PersonNo = personNo,
                PersonClientId = personClientId,
                CredentialId = credentialId,
                CredentialNo = credentialNo,
                CredentialClientId = credentialClientId,
                UserName = userName,
                WorkstationName = workstationName,
                AreaId = areaId,
                AreaName = areaName,
                AreaClientId = areaClientId,
                Text = text,
                CreationTime = creationTime,
                Properties = properties.Select(p => new AmsEventProperty(p.Key, p.Value)).ToList()
            };
        }

        public object Clone()
        {
            // MemberwiseClone copies each field by reference, so the strings and the property
            // objects are shared.
            var clone = (AmsEvent)MemberwiseClone();
            // Only the list is new, so adding to or removing from the clone's Properties leaves
            // the source's list alone. AmsEventProperty has no setters, so sharing its instances
            // carries no changes across.
            clone.Properties = Properties.ToList();
            return clone;
        }
    }
}
