/*
 * Translates data between API models, message-broker contracts, application queries and commands,
 * and domain events. Domain events become API events: person fields are renamed to
 * credential-holder fields, an expiration time is pulled from the property list, and the
 * properties collapse into a dictionary. API events then become broker contracts through a
 * positional constructor. Incoming queries and requests become domain queries, with their base64
 * cursor string decoded to a long, and the domain response's long cursor is encoded back to a
 * string. Broker event specifications and ACS events become AddEventCommand instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AutoMapper;
using Ixdalin.Ace.Contracts;
using Ixdalin.Events.Api.Application.Commands;
using Ixdalin.Events.Api.Application.Helpers;
using Ixdalin.Events.Api.Application.Queries;
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Api.Models;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Events;
using AmsEvent = Ixdalin.Events.Api.Models.AmsEvent;
using AmsEventContract = Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent;
using DomainAmsEvent = Ixdalin.Events.Domain.AggregatesModel.EventsAggregate.AmsEvent;

namespace Ixdalin.Events.Api.Infrastructure.AutoMapper
{
    [ExcludeFromCodeCoverage]
    internal class EventsProfile : Profile
    {
        public EventsProfile()
        {
            // The contract is built purely by position, so the argument order must match the
            // contract constructor, and the trailing comments name its parameters. All four
            // division id slots are always passed as null here.
            CreateMap<AmsEvent, AmsEventContract>()
                .ConvertUsing(d => new AmsEventContract(
                    d.EventGuid,                // eventGuid
                    d.DomainId,                 // domainId
                    d.EventTypeId,              // eventType
                    d.CreationTime,             // definitive
                    d.LoggedTime,               // transient
                    d.DisplayText,              // displayText
                    d.DeviceId,                 // deviceId
                    d.DeviceName,               // deviceName
                    null,                       // domain divisionId
                    d.CredentialHolderId,       // personId
                    d.CredentialHolderFirstName,// firstName
                    d.CredentialHolderLastName, // lastName
                    d.CredentialHolderNo,       // personNumber
                    null,                       // cardHolder divisionId
                    d.CredentialId,             // cardNumberId
                    d.CredentialNo,             // cardNumber
                    null,                       // card divisionId
                    d.AreaId,                   // roomId
                    d.AreaName,                 // roomName
                    null,                       // room divisionId
                    d.UserName,                 // userName
                    d.WorkstationName,          // clientId
                    d.Properties                // properties
                ));

            // Members not listed here map by matching names under AutoMapper convention.
            // ExpirationTime and Properties both read the same source property list, through
            // separate helpers.
            CreateMap<DomainAmsEvent, Models.AmsEvent>()
               .ForMember(d => d.DisplayText, opt => opt.MapFrom(src => src.Text))
               .ForMember(d => d.CredentialHolderId, opt => opt.MapFrom(src => src.PersonId))
               .ForMember(d => d.CredentialHolderFirstName, opt => opt.MapFrom(src => src.PersonFirstName))
               .ForMember(d => d.CredentialHolderLastName, opt => opt.MapFrom(src => src.PersonLastName))
               .ForMember(d => d.CredentialHolderNo, opt => opt.MapFrom(src => src.PersonNo))
               .ForMember(d => d.LoggedTime, opt => opt.MapFrom(src => src.InsertTime))
               .ForMember(d => d.ExpirationTime, opt => opt.MapFrom(src => GetDateTime(src.Properties)))
               .ForMember(d => d.Properties, opt => opt.MapFrom(src => GetProperties(src.Properties)));

            // Only the cursor needs custom handling, because the string cursor becomes a nullable
            // long. The remaining members map by name.
            CreateMap<EventsBasicQuery, EventsDomainBasicQuery>()
                .ForMember(e => e.Cursor, opt => opt.MapFrom(src => MapCursor(src)));
            
            CreateMap<EventsQuery, EventsDomainQuery>()
                .ForMember(e => e.Cursor, opt => opt.MapFrom(src => MapCursor(src)));

            // Limit and cursor come from the nested PagingRequest rather than from top-level
            // members. The text filters go through Trim, so null or empty values pass unchanged
            // and any other value loses its leading and trailing whitespace.
            CreateMap<IDialogManagerEventsRequest, EventsDomainQuery>()
                .ForMember(e => e.Cursor, opt => opt.MapFrom(src => MapCursor(src)))
                .ForMember(e => e.Limit, opt => opt.MapFrom(src => src.PagingRequest.Limit))
                .ForMember(e => e.EventTypeIds, opt => opt.MapFrom(src => src.EventTypeIds))
                .ForMember(e => e.Firstname, opt => opt.MapFrom(src=> Trim(src.Firstname)))
                .ForMember(e => e.Lastname, opt => opt.MapFrom(src=> Trim(src.Lastname)))
                .ForMember(e => e.PersonNo, opt => opt.MapFrom(src=>Trim(src.PersonNo)))
                .ForMember(e => e.CardNo, opt => opt.MapFrom(src=>Trim(src.CardNo)))
                .ForMember(e => e.UserName, opt => opt.MapFrom(src=>Trim(src.UserName)))
                .ForMember(e => e.DeviceName, opt => opt.MapFrom(src=>Trim(src.DeviceName)))
                .ForMember(e => e.AreaName, opt => opt.MapFrom(src=>Trim(src.AreaName)))
                .ForMember(e => e.FromDateTime, opt => opt.MapFrom(src => src.FromDateTime))
                .ForMember(e => e.UntilDateTime, opt => opt.MapFrom(src => src.UntilDateTime))
                .ForMember(e => e.TimeSlotMode, opt => opt.MapFrom(src => src.TimeSlotMode));
            
            // Same paging pattern as the dialog request. The id lists are mapped straight across
            // by MapFrom.
            CreateMap<IEventsRequest, EventsDomainQuery>()
                .ForMember(e => e.Cursor, opt => opt.MapFrom(src => MapCursor(src)))
                .ForMember(e => e.Limit, opt => opt.MapFrom(src => src.PagingRequest.Limit))
                .ForMember(e => e.EventGuids, opt => opt.MapFrom(src => src.EventGuids))
                .ForMember(e => e.DeviceIds, opt => opt.MapFrom(src => src.DeviceIds))
                .ForMember(e => e.EventTypeIds, opt => opt.MapFrom(src => src.EventTypeIds));
                
            // This is the reverse direction of the cursor handling: the domain's long cursor is
            // encoded into the string the client sends back on its next request.
            CreateMap<EventsDomainQueryResponse, EventsQueryResponse>()
                .ForMember(e => e.NextCursor, opt => opt.MapFrom(src => MapCursor(src)));

            CreateMap<EventSpecification, AddEventCommand>()
                .ConvertUsing( spec => MapEventSpecification(spec));

            // AcsEventMapper.Convert receives ThrowException as its error callback, so any
            // exception it reports propagates out of the mapping call. Its result is cast to
            // AddEventCommand, which fails with an InvalidCastException if the returned object is
            // of another type.
            CreateMap<AcsEvent, AddEventCommand>()
                .ConvertUsing(d => (AddEventCommand)AcsEventMapper.Convert(d, ThrowException));    
        }

        /// <summary>
        /// Serves only as the error callback for AcsEventMapper. It throws the exception it is
        /// handed, turning a reported error into a mapping failure.
        /// </summary>
        private static void ThrowException(Exception exc)
        {
            throw exc;
        }

        /// <summary>
        /// Every value is copied by position, so the order must track the AddEventCommand
        /// constructor. Note that the last name comes before the first name here, unlike in the
        /// contract mapping above.
        /// </summary>
        private static AddEventCommand MapEventSpecification(MessageBroker.Contracts.Payloads.EventSpecification spec)
        {
            return new AddEventCommand(
                spec.EventGuid,
                spec.ExternId,
                spec.DomainId,
                spec.EventTypeId,
                spec.DeviceId,
                spec.DeviceName,
                spec.DeviceDivisionId,
                spec.PersonId,
                spec.PersonLastName,
                spec.PersonFirstName,
                spec.PersonNo,
                spec.PersonDivisionId,
                spec.CredentialId,
                spec.CredentialNo,
                spec.CredentialDivisionId,
                spec.UserName,
                spec.WorkstationName,
                spec.AreaId,
                spec.AreaName,
                spec.AreaDivisionId,
                spec.Text,
                spec.CreationTime,
                spec.Properties,
                spec.IgnorePersist);
        }

        /// <summary>
        /// A null or empty cursor yields null. Any other value is decoded to a long by a new
        /// Base64CursorTransform.
        /// </summary>
        private static long? MapCursor(EventsBasicQuery src) =>
            !string.IsNullOrEmpty(src.Cursor)
                ? new Base64CursorTransform().DecodeLong(src.Cursor)
                : (long?)null;
        
        /// <summary>
        /// Identical to the basic-query overload. A separate overload is needed because each source
        /// type has its own Cursor member.
        /// </summary>
        private static long? MapCursor(EventsQuery src) =>
            !string.IsNullOrEmpty(src.Cursor)
                ? new Base64CursorTransform().DecodeLong(src.Cursor)
                : (long?)null;

        /// <summary>
        /// If PagingRequest is null, the ?. makes the cursor null, IsNullOrEmpty is true, and the
        /// method returns null without decoding.
        /// </summary>
        private static long? MapCursor(IDialogManagerEventsRequest src) =>
            !string.IsNullOrEmpty(src.PagingRequest?.Cursor)
                ? new Base64CursorTransform().DecodeLong(src.PagingRequest?.Cursor)
                : (long?)null;

        /// <summary>
        /// Same null handling as the dialog-request overload, applied to IEventsRequest.
        /// </summary>
        private static long? MapCursor(IEventsRequest src) =>
            !string.IsNullOrEmpty(src.PagingRequest?.Cursor)
                ? new Base64CursorTransform().DecodeLong(src.PagingRequest?.Cursor)
                : (long?)null;

        /// <summary>
        /// This is the inverse of the decoders: a missing NextCursor gives a null string, and a
        /// present value is encoded with EncodeLong.
        /// </summary>
        private static string MapCursor(EventsDomainQueryResponse src) =>
            !src.NextCursor.HasValue
                ? null
                : new Base64CursorTransform().EncodeLong(src.NextCursor.Value);

        private static DateTimeOffset? GetDateTime(IList<AmsEventProperty> properties)
        {
            // Only the first property with the key "expiration-time" is used. If several carry
            // that key, the later ones are ignored, which matches the first-wins rule in
            // GetProperties.
            var expirationTime = properties.FirstOrDefault(e => e.Key == "expiration-time")?.Value;
            // A missing, empty or unparseable value yields null instead of an exception.
            // RoundtripKind keeps an explicit offset or Z marker from the text.
            return !string.IsNullOrEmpty(expirationTime) 
                    && DateTimeOffset.TryParse(expirationTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out var result) 
                ? result 
                : (DateTimeOffset?)null;
        }
        
        private static IDictionary<string, string> GetProperties(IList<AmsEventProperty> properties)
        {
            // A new dictionary is built for each call, so the result shares no storage with the
            // source list.
            Dictionary<string, string> props = new Dictionary<string, string>();
            foreach (var prop in properties)
            {
                // The first occurrence of a key wins and later duplicates are dropped silently.
                // For example, entries a=1 then a=2 produce {a: 1} rather than a duplicate-key
                // exception from Add.
                if (props.ContainsKey(prop.Key) == false) props.Add(prop.Key, prop.Value);
            } 
            return props;
        }

        /// <summary>
        /// Guard clause for null properties on queries, just to return the null instead of an exception for String.Trim()
        /// </summary>
        private static string Trim(string property) => string.IsNullOrEmpty(property) ? property : property.Trim();
    }
}
