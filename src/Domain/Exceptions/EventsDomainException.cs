/*
 * A domain exception that wraps an underlying error with a message.
 */
using System;

namespace Ixdalin.Events.Domain.Exceptions
{
    public class EventsDomainException : Exception
    {
        public EventsDomainException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
