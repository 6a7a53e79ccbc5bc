/*
 * Turns an incoming AcsEvent into an AddEventCommand for MediatR. Convert first copies the event's
 * properties through GetProperties, which strips a leading '!' and drops empty values. It then
 * reads the named fields with GetValue, which tries candidate keys in order and takes the first
 * non-empty one; the event's own DeviceId, CredentialHolderId and CredentialId take priority when
 * set. Finally it adds a normalized "expiration-time" entry, deletes helper keys and empty values,
 * and passes the remaining dictionary to the command.
 */
using System;
using MediatR;
using System.Linq;
using System.Collections.Generic;

namespace Ixdalin.Events.Api.Application.Helpers
{
    using Ixdalin.Ace.Contracts;
    using Ixdalin.Events.Api.Application.Commands;
    using Ixdalin.Events.Domain.Models;
    using Newtonsoft.Json;

    internal static class AcsEventMapper
    {
        /// <summary>
        /// The optional failureCallback only receives errors from the expiration-time step; when it
        /// is null those errors are ignored and conversion continues.
        /// </summary>
        public static IRequest<DomainResponse> Convert(AcsEvent ev, Action<Exception> failureCallback = null)
        {
            if (ev == null)
            {
                throw new ArgumentNullException(nameof(ev));
            }

            // GetProperties builds a new dictionary, so the later Add and Remove calls never touch
            // ev.Properties.
            var propertyDictionary = GetProperties(ev);

            // Devices
            var deviceId = ev.DeviceId ?? GetValue(propertyDictionary, "devices.devid", "devices.id", "devid");
            var displayText = GetValue(propertyDictionary, "devices.displaytext");
            var deviceClientId = GetValue(propertyDictionary, "devices.clientid");

            // Persons
            var credentialHolderId = ev.CredentialHolderId ?? GetValue(propertyDictionary, "persons.persid", "persid");
            // Keys are tried left to right, so "persons.lastname" wins over the fallback key when
            // both hold non-empty values.
            var lastName = GetValue(propertyDictionary, "persons.lastname", "EventPropertiesKeys.LastName");
            var firstName = GetValue(propertyDictionary, "persons.firstname", "EventPropertiesKeys.FirstName");
            var personNo = GetValue(propertyDictionary, "persons.persno");
            var personClientId = GetValue(propertyDictionary, "persons.clientid");

            // Cards
            var credentialId = ev.CredentialId ?? GetValue(propertyDictionary, "cards.cardid");
            var cardNo = GetValue(propertyDictionary, "cards.cardno");
            var cardClientId = GetValue(propertyDictionary, "cards.clientid");

            // Areas
            var areaId = GetValue(propertyDictionary, "areas.areaid");
            var areaName = GetValue(propertyDictionary, "areas.name");
            var areaClientId = GetValue(propertyDictionary, "areas.clientid");

            // Misc
            var user = GetValue(propertyDictionary, "user");
            var workstation = GetValue(propertyDictionary, "ws");
            var ancillaryTexts = GetValue(propertyDictionary, "EventPropertiesKeys.DisplayText");
            // special cases - re/map some keys
            var expirationTime = GetValue(propertyDictionary, "EventPropertiesKeys.ExpirationTime");
            // The raw value is parsed as JSON, so a malformed value throws here and is passed to
            // failureCallback instead of stopping the conversion.
            try
            {
                if (expirationTime != null)
                {
                    var dateTimeOffset = JsonConvert.DeserializeObject<DateTimeOffset>(expirationTime);
                    // force domain key 'expiration-time' to ISO 8601
                    var isoDate = dateTimeOffset.ToString("o");
                    // Dictionary.Add throws if the properties already contain "expiration-time";
                    // that exception is handled by the same catch.
                    propertyDictionary.Add("expiration-time", isoDate);
                }
            }
            catch (Exception ex)
            {
                failureCallback?.Invoke(ex);
            }

            // This runs after the expiration-time lookup because that lookup reads an
            // "EventPropertiesKeys" key. ToList takes a snapshot first, since removing entries
            // while enumerating a Dictionary throws.
            foreach (var x in propertyDictionary.Keys
                                                .Where(x => x.StartsWith("EventPropertiesKeys"))
                                                .ToList())
            {
                propertyDictionary.Remove(x);
            }

            foreach (var kv in propertyDictionary
                               .Where(x => string.IsNullOrEmpty(x.Value))
                               .ToList())
            {
                propertyDictionary.Remove(kv.Key);
            }

            // The offset is sent one higher and as text, so offset 41 becomes "42". The source is
            // always "ACE" and the last argument is always false.
            return new AddEventCommand(
                ev.EventId,
                (ev.Offset + 1).ToString(),
                "ACE",
                ev.EventTypeId,
                deviceId,
                displayText,
                deviceClientId,
                credentialHolderId,
                lastName,
                firstName,
                personNo,
                personClientId,
                credentialId,
                cardNo,
                cardClientId,
                user,
                workstation,
                areaId,
                areaName,
                areaClientId,
                ancillaryTexts,
                ev.CreationTime,
                propertyDictionary,
                false);
        }

        /// <summary>
        /// A value such as "!abc" is stored as "abc". A bare "!" becomes empty after stripping and
        /// is left out like any other empty value.
        /// </summary>
        private static Dictionary<string, string> GetProperties(AcsEvent ev)
        {
            var props = new Dictionary<string, string>();
            foreach (var kv in ev.Properties)
            {
                var k = kv.Key;
                var v = kv.Value;
                if (!string.IsNullOrEmpty(v))
                {
                    // ACE stores references to blob properties in the Event table row instead of the actual value.
                    // Any value that is not null or empty but the first char is '!' is a reference to a blob property.
                    if (v.StartsWith("!"))
                    {
                        v = v[1..];
                    }
                }

                if (!string.IsNullOrEmpty(v))
                {
                    props.Add(k, v);
                }
            }

            return props;
        }

        /// <summary>
        /// Returns null when the dictionary is null, when no key is present, or when every matching
        /// value is empty.
        /// </summary>
        private static string? GetValue(IDictionary<string, string> properties, params string[] keys)
        {
            if (properties == null)
            {
                return null;
            }

            foreach (var key in keys)
            {
                if (properties.TryGetValue(key, out var value))
                {
                   if (!string.IsNullOrEmpty(value))
                        return value;
                }
            }

            return null;
        }
    }
}
