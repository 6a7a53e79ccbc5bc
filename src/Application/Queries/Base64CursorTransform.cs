/*
 * Turns page cursors into opaque Base64 text of their UTF-8 form and back; a long cursor is
 * written as invariant-culture digits before encoding.
 */
using System;
using System.Globalization;
using System.Text;

namespace Ixdalin.Events.Api.Application.Queries
{
    internal class Base64CursorTransform : ICursorTransform
    {
        public string EncodeString(string cursorObject) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(cursorObject));

        public string DecodeString(string cursorValue) =>
            Encoding.UTF8.GetString(Convert.FromBase64String(cursorValue));

        public string EncodeLong(long cursorObject) =>
            EncodeString(cursorObject.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Throws a FormatException when the value is not valid Base64 or its decoded text is not a
        /// whole number.
        /// </summary>
        public long DecodeLong(string cursorValue) =>
            long.Parse(DecodeString(cursorValue), CultureInfo.InvariantCulture);
    }
}
