/*
 * Runs an events query through the query store, then passes each returned event through the masker
 * with the query's division ids and drops any event the masker returns as null. Both query shapes
 * share this masking step. Only the Events list is replaced on the store's response object, which
 * is then returned.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Api.Application.Services.Masker;

namespace Ixdalin.Events.Api.Application.Queries
{
    internal class EventsQueryService : IEventsQueryService
    {
        private readonly IEventsQueries _queries;
        private readonly IEventMasker _masker;

        public EventsQueryService(IEventsQueries queries, IEventMasker masker)
        {
            _queries = queries;
            _masker = masker;
        }

        public async Task<EventsDomainQueryResponse> QueryAsync(EventsDomainBasicQuery query) =>
            Mask(await _queries.QueryAsync(query), query);

        public async Task<EventsDomainQueryResponse> QueryAsync(EventsDomainQuery query) =>
            Mask(await _queries.QueryAsync(query), query);

        /// <summary>
        /// Limits the page to the granted divisions: an event the masker hides is left out, the
        /// paging cursor stays as the query gave it.
        /// </summary>
        private EventsDomainQueryResponse Mask(EventsDomainQueryResponse response, DomainPagedQuery query)
        {
            // A null DivisionIds list gives null here, and the masker receives that null as is.
            var grantedDivisions = query.DivisionIds?.ToArray();
            response.Events = response.Events
                .Select(ev => _masker.MaskContent(ev, grantedDivisions))
                .Where(ev => ev != null)
                .ToList();
            return response;
        }
    }
}
