/*
 * Provides the fixed set of domain ids, ACE and IP, that user-scoped event queries are limited to.
 */
using System;
using System.Collections.Generic;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Events.Api.Extensions
{
    internal static class UserContextExtensions
    {
        /// <summary>
        /// The context's contents are never read and only a null context is rejected. Each call
        /// builds a fresh list.
        /// </summary>
        public static IReadOnlyList<string> GetActiveDomainIds(this UserContext userContext)
        {
            if (userContext == null)
            {
                throw new ArgumentNullException(nameof(userContext));
            }

            return new List<string>
            {
                "ACE",
                "IP"
            };
        }
    }
}
