/*
 * Looks up events by their ACE event numbers. The request's cursor and limit become an
 * EventsQuery, which is mapped to a domain query and then given the requested event numbers, the
 * user's granted divisions and the active domain ids before it runs. Results are mapped to broker
 * AmsEvent payloads with the next cursor. Exceptions are not caught, so a failure leaves the
 * request without a reply.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Events.Api.Application.Queries;
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Api.Extensions;
using Ixdalin.Events.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Events;
using MassTransit;
using Microsoft.Extensions.Logging;
using AmsEvent = Ixdalin.Events.Api.Models.AmsEvent;

namespace Ixdalin.Events.Api.Consumers
{
    internal class EventsLegacyRequestConsumer : IConsumer<IEventsByAceEventNoRequest>
    {
        private readonly ILogger<EventsLegacyRequestConsumer> _logger;
        private readonly IEventsQueryService _queryService;
        private readonly IMapper _mapper;

        public EventsLegacyRequestConsumer(
            ILogger<EventsLegacyRequestConsumer> logger,
            IMapper mapper,
            IEventsQueryService queryService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _queryService = queryService ?? throw new ArgumentNullException(nameof(queryService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IEventsByAceEventNoRequest> context)
        {
            if (context?.Message == null)
            {
                return;
            }

            var response = await HandleRequestAsync(context.Message);

            await context.RespondAsync(response);
        }

        private async Task<EventsRequestResponse> HandleRequestAsync(IEventsByAceEventNoRequest request)
        {
            var query = new EventsQuery
            {
                Cursor = request.PagingRequest.Cursor,
                Limit = request.PagingRequest.Limit
            };
            var eventDomainQuery = _mapper.Map<EventsQuery, EventsDomainQuery>(query);
            // ToList copies the numbers into a new list held by the query. AceEventNos must not be
            // null, or ToList throws.
            eventDomainQuery.EventNumbers = request.AceEventNos.ToList();
            // UserContext is dereferenced directly here, so it must be non-null. Once this line
            // has run, the null-conditional on the next line always reaches GetActiveDomainIds.
            eventDomainQuery.DivisionIds = request.UserContext.GrantedDivisions?.Select(x => x.Key).ToList();
            eventDomainQuery.DomainIds = request.UserContext?.GetActiveDomainIds();

            var domainResult = await _queryService.QueryAsync(eventDomainQuery);
            var result = _mapper.Map<EventsDomainQueryResponse, EventsQueryResponse>(domainResult);
            return new EventsRequestResponse
            {
                PagingResponse = new PagingResponse(result.NextCursor),
                Events = result.Events.Select(x => _mapper.Map<AmsEvent, Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent>(x)).ToList()
            };
        }
    }
}
