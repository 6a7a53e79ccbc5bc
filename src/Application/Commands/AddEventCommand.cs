/*
 * Carries the data for a new event through MediatR as an immutable request that yields a
 * DomainResponse. Every value is set once in the constructor and exposed through get-only
 * properties, so a command cannot be changed after it is built. The constructor also fills in one
 * default: for the "AMS" domain, a missing external id is replaced by the event's Guid. The
 * handler copies these values into a domain event and turns IgnorePersist into the processing
 * context's persistence flag.
 */
using Ixdalin.Events.Domain.Models;
using MediatR;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Ixdalin.Events.Api.Application.Commands
{
    internal class AddEventCommand : IRequest<DomainResponse>
    {
        [DataMember]
        [Required]
        public Guid EventGuid { get; }

        [DataMember]
        [Required]
        public string DomainId { get; }

        [DataMember]
        public string ExternId { get; }

        [DataMember]
        public string EventTypeId { get; }

        [DataMember]
        public string DeviceId { get; }

        [DataMember]
        public string DeviceName { get; }

        [DataMember]
        public string DeviceClientId { get; }

        [DataMember]
        public string PersonId { get; }

        [DataMember]
        public string PersonLastName { get; }

        [DataMember]
        public string PersonFirstName { get; }

        [DataMember]
        public string PersonNo { get; }

        [DataMember]
        public string PersonClientId { get; }

        [DataMember]
        public string CredentialId { get; }

        [DataMember]
        public string CredentialNo { get; }

        [DataMember]
        public string CredentialClientId { get; }

        [DataMember]
        public string UserName { get; }

        [DataMember]
        public string WorkstationName { get; }

        [DataMember]
        public string AreaId { get; }

        [DataMember]
        public string AreaName { get; }

        [DataMember]
        public string AreaClientId { get; }

        [DataMember]
        public string MessageText { get; }

        [DataMember]
        [Required]
        public IDictionary<string, string> Properties { get; }

        [DataMember]
        [Required]
        public DateTimeOffset CreationTime { get; }

        /// <summary>
        /// Defaults to false in the constructor, so events are persisted unless a caller asks
        /// otherwise.
        /// </summary>
        [DataMember]
        public bool IgnorePersist { get; }

        /// <summary>
        /// Parameter order matters to callers: externId comes before domain, and creationTime comes
        /// before properties. The properties dictionary is stored as the reference it was given.
        /// </summary>
        public AddEventCommand(Guid eventGuid, string externId,
         string domain,
         string eventTypeId,
         string deviceId,
         string deviceName,
         string deviceClientId,
         string personId,
         string personLastName,
         string personFirstName,
         string personNo,
         string personClientId,
         string credentialId,
         string credentialNo,
         string credentialClientId,
         string userName,
         string workstationName,
         string areaId,
         string areaName,
         string areaClientId,
         string messageText,
         DateTimeOffset creationTime,
         IDictionary<string, string> properties, bool ignorePersist = false)
        {
            EventGuid = eventGuid;
            ExternId = externId;
            EventTypeId = eventTypeId;
            // The constructor parameter is named domain but fills DomainId, which the external id
            // rule below reads. DomainId is assigned before that check runs.
            DomainId = domain;
            CreationTime = creationTime;
            Properties = properties;
            DeviceId = deviceId;
            DeviceName = deviceName;
            DeviceClientId = deviceClientId;
            PersonId = personId;
            PersonLastName = personLastName;
            PersonFirstName = personFirstName;
            PersonNo = personNo;
            PersonClientId = personClientId;
            CredentialId = credentialId;
            CredentialNo = credentialNo;
            CredentialClientId = credentialClientId;
            UserName = userName;
            WorkstationName = workstationName;
            AreaId = areaId;
            AreaName = areaName;
            AreaClientId = areaClientId;
            MessageText = messageText;
            IgnorePersist = ignorePersist;
            // The match on "AMS" is exact and case-sensitive, and both null and empty external ids
            // count as missing. For example, externId "" with domain "AMS" sets ExternId to the
            // Guid's default 36-character hyphenated text, while domain "ams" or any non-empty
            // externId leaves ExternId unchanged.
            if (string.IsNullOrEmpty(externId) && DomainId == "AMS")
            {
                ExternId = EventGuid.ToString();
            }
        }
    }
}
