/*
 * Removes from an event the details a caller may not see, based on the list of divisions the
 * caller has been granted. MaskContent works on the object returned by Clone rather than the one
 * passed in. If the device's client is not granted, it returns null. Otherwise each group of area,
 * person and credential fields whose client is not granted is overwritten with a fixed mask. For
 * area and person, the group's values are also replaced inside Text before the fields themselves
 * are overwritten.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using System;
using System.Linq;

namespace Ixdalin.Events.Api.Application.Services.Masker
{
    internal class EventMasker : IEventMasker
    {
        /// <summary>
        /// Sixteen 'X' characters, written over every hidden field and every hidden substring of
        /// Text.
        /// </summary>
        private static readonly string _maskedValue = new string('X', 16);
        public AmsEvent MaskContent(AmsEvent amsEvent, string[] grantedDivisions)
        {
            // A null client id counts as permitted, so a group with no owning client is never
            // masked. The comparison ignores case, so "div1" matches a granted "DIV1".
            bool NoPermissionGranted(string value)
            {
                return value != null && !grantedDivisions.Contains(value, StringComparer.InvariantCultureIgnoreCase);
            }

            // A missing text or value leaves the text as it is.
            string MaskValue(string text, string value)
            {
                return string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value) ? text : text.Replace(value, _maskedValue);
            }

            // Null input or a null grant list gives null, the same result as a denied device.
            if (amsEvent == null || grantedDivisions == null) return null;
            var maskedEvent = (AmsEvent) amsEvent.Clone();

            // A denied device hides the whole event, not just some of its fields.
            if (NoPermissionGranted(maskedEvent.DeviceClientId)) return null;

            if (NoPermissionGranted(maskedEvent.AreaClientId))
            {
                // Text is rewritten before AreaId and AreaName are overwritten, because MaskValue
                // needs their original values. Example: Text "Door A1 opened" with AreaName "A1"
                // becomes "Door XXXXXXXXXXXXXXXX opened".
                maskedEvent.Text = MaskValue(MaskValue(maskedEvent.Text, maskedEvent.AreaId), maskedEvent.AreaName);
                maskedEvent.AreaId = _maskedValue;
                maskedEvent.AreaName = _maskedValue;
                maskedEvent.AreaClientId = _maskedValue;
            }

            if (NoPermissionGranted(maskedEvent.PersonClientId))
            {
                maskedEvent.Text = MaskValue(MaskValue(MaskValue(maskedEvent.Text, maskedEvent.PersonId),
                    maskedEvent.PersonLastName), maskedEvent.PersonFirstName);
                maskedEvent.PersonId = _maskedValue;
                maskedEvent.PersonLastName = _maskedValue;
                maskedEvent.PersonFirstName = _maskedValue;
                // PersonNo is masked as a field, but it is not searched for in Text.
                maskedEvent.PersonNo = _maskedValue;
                maskedEvent.PersonClientId = _maskedValue;
            }

            // Credential values are not replaced inside Text; only the fields are masked.
            if (NoPermissionGranted(maskedEvent.CredentialClientId))
            {
                maskedEvent.CredentialId = _maskedValue;
                maskedEvent.CredentialNo = _maskedValue;
                maskedEvent.CredentialClientId = _maskedValue;
            }

            return maskedEvent;
        }
    }
}
