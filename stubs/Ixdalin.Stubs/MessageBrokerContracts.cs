// Stand-in for the message-broker contracts package: the payloads, requests, responses, commands and
// facts that the Events service exchanges with the rest of the system.
using System;
using System.Collections.Generic;

namespace Ixdalin.MessageBroker.Contracts.Payloads
{
    public class AmsEvent
    {
        public AmsEvent(Guid eventGuid, string domainId, string eventType, DateTimeOffset definitive,
            DateTimeOffset? transient, string displayText, string deviceId, string deviceName,
            string domainDivisionId, string personId, string firstName, string lastName, string personNumber,
            string cardHolderDivisionId, string cardNumberId, string cardNumber, string cardDivisionId,
            string roomId, string roomName, string roomDivisionId, string userName, string clientId,
            IDictionary<string, string> properties)
        {
            EventGuid = eventGuid;
            DomainId = domainId;
            EventType = eventType;
            Definitive = definitive;
            Transient = transient;
            DisplayText = displayText;
            DeviceId = deviceId;
            DeviceName = deviceName;
            DomainDivisionId = domainDivisionId;
            PersonId = personId;
            FirstName = firstName;
            LastName = lastName;
            PersonNumber = personNumber;
            CardHolderDivisionId = cardHolderDivisionId;
            CardNumberId = cardNumberId;
            CardNumber = cardNumber;
            CardDivisionId = cardDivisionId;
            RoomId = roomId;
            RoomName = roomName;
            RoomDivisionId = roomDivisionId;
            UserName = userName;
            ClientId = clientId;
            Properties = properties;
        }

        public Guid EventGuid { get; }
        public string DomainId { get; }
        public string EventType { get; }
        public DateTimeOffset Definitive { get; }
        public DateTimeOffset? Transient { get; }
        public string DisplayText { get; }
        public string DeviceId { get; }
        public string DeviceName { get; }
        public string DomainDivisionId { get; }
        public string PersonId { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string PersonNumber { get; }
        public string CardHolderDivisionId { get; }
        public string CardNumberId { get; }
        public string CardNumber { get; }
        public string CardDivisionId { get; }
        public string RoomId { get; }
        public string RoomName { get; }
        public string RoomDivisionId { get; }
        public string UserName { get; }
        public string ClientId { get; }
        public IDictionary<string, string> Properties { get; }
    }

    public class EventSpecification
    {
        public Guid EventGuid { get; set; }
        public string ExternId { get; set; }
        public string DomainId { get; set; }
        public string EventTypeId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceDivisionId { get; set; }
        public string PersonId { get; set; }
        public string PersonFirstName { get; set; }
        public string PersonLastName { get; set; }
        public string PersonNo { get; set; }
        public string PersonDivisionId { get; set; }
        public string CredentialId { get; set; }
        public string CredentialNo { get; set; }
        public string CredentialDivisionId { get; set; }
        public string UserName { get; set; }
        public string WorkstationName { get; set; }
        public string AreaId { get; set; }
        public string AreaName { get; set; }
        public string AreaDivisionId { get; set; }
        public string Text { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public bool IgnorePersist { get; set; }
    }

    /// <summary>The user a request is made for; GrantedDivisions maps division ids to their names.</summary>
    public class UserContext
    {
        public IDictionary<string, string> GrantedDivisions { get; set; }
    }

    public class PagingRequest
    {
        public string Cursor { get; set; }
        public int Limit { get; set; }
    }

    public class PagingResponse
    {
        public PagingResponse(string cursor)
        {
            Cursor = cursor;
        }

        /// <summary>The cursor of the next page, or null when there is none.</summary>
        public string Cursor { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.Events
{
    using Ixdalin.MessageBroker.Contracts.Payloads;

    public interface IEventsRequest
    {
        PagingRequest PagingRequest { get; }
        UserContext UserContext { get; }
        Guid[] EventGuids { get; }
        string[] DeviceIds { get; }
        string[] EventTypeIds { get; }
    }

    public interface IDialogManagerEventsRequest
    {
        PagingRequest PagingRequest { get; }
        UserContext UserContext { get; }
        string DivisionId { get; }
        string[] EventTypeIds { get; }
        DateTimeOffset? FromDateTime { get; }
        DateTimeOffset? UntilDateTime { get; }
        string Firstname { get; }
        string Lastname { get; }
        string PersonNo { get; }
        string CardNo { get; }
        string UserName { get; }
        string DeviceName { get; }
        string AreaName { get; }
        bool TimeSlotMode { get; }
    }

    public interface IEventsIntegrationRequest
    {
        PagingRequest PagingRequest { get; }
        UserContext UserContext { get; }
        DateTimeOffset? CreatedFrom { get; }
        DateTimeOffset? CreatedUntil { get; }
        string CredentialHolderId { get; }
        string CredentialId { get; }
        string[] DeviceId { get; }
    }

    public interface IEventsByAceEventNoRequest
    {
        PagingRequest PagingRequest { get; }
        UserContext UserContext { get; }
        long[] AceEventNos { get; }
    }

    public class EventsRequestResponse
    {
        public PagingResponse PagingResponse { get; set; }
        public List<AmsEvent> Events { get; set; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes
{
    public interface IEventTypesRequest
    {
    }

    public interface IEventTypesResponse
    {
        EventType[] EventTypes { get; }
    }

    public class EventType
    {
        public string Id { get; set; }
        public string Domain { get; set; }
        public string[] Tags { get; set; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Commands.Events
{
    using Ixdalin.MessageBroker.Contracts.Payloads;

    public interface IPublishEventCommand
    {
        EventSpecification EventSpecification { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Commands.Versions
{
    public interface ISendVersionCommand
    {
    }
}

namespace Ixdalin.MessageBroker.Contracts.Facts.Versions
{
    public interface IVersionFact
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        bool IsApi { get; }
        string Version { get; }
        string ProductVersion { get; }
    }
}
