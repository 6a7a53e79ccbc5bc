/*
 * Declares paired encode and decode operations that turn string or long cursor values into cursor
 * strings and back.
 */
namespace Ixdalin.Events.Api.Application.Queries
{
    public interface ICursorTransform
    {
        string EncodeString(string cursorObject);
        string DecodeString(string cursorValue);
        string EncodeLong(long cursorObject);
        long DecodeLong(string cursorValue);
    }
}
