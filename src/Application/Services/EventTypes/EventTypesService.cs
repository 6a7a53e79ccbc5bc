/*
 * Fetches the full event-type list through a MassTransit request each time a method is called. It
 * then filters the list, by the integration tag or by the ACE domain, and yields the ids of the
 * matching types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Events.Api.Application.Constants;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using MassTransit;

namespace Ixdalin.Events.Api.Application.Services.EventTypes
{
    /// <summary>
    /// Asks the event-types service of the system for the known event types.
    /// </summary>
    internal class EventTypesService : IEventTypesService
    {
        private readonly IRequestClient<IEventTypesRequest> _client;

        public EventTypesService(IRequestClient<IEventTypesRequest> client)
        {
            _client = client;
        }

        public async Task<IEnumerable<string>> GetIntegrationEventTypeIdsAsync() =>
            (await GetEventTypesAsync()).Where(t => t.Tags?.Contains(EntityTags.Integration) == true).Select(t => t.Id);

        public async Task<IEnumerable<string>> GetAceEventTypeIdsAsync() =>
            (await GetEventTypesAsync()).Where(t => t.Domain == "ACE").Select(t => t.Id);

        /// <summary>
        /// A null EventTypes array in the response becomes an empty one, so callers get no ids
        /// instead of a null.
        /// </summary>
        private async Task<EventType[]> GetEventTypesAsync() =>
            (await _client.GetResponse<IEventTypesResponse>(new { })).Message.EventTypes ?? new EventType[0];
    }
}
