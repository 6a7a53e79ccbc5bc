/*
 * Answers integration event requests by building a basic query from the request's paging, date
 * range, credential and device filters. The query is restricted to the user's granted divisions
 * and to the ACE domain only, and the query service's result is mapped into broker AmsEvent
 * payloads with the next cursor. There is no exception handling, so a failed query propagates out
 * of Consume and no response is sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Events.Api.Application.Queries;
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Events;
using MassTransit;
using Microsoft.Extensions.Logging;
using AmsEvent = Ixdalin.Events.Api.Models.AmsEvent;

namespace Ixdalin.Events.Api.Consumers
{
    internal class EventsIntegrationRequestConsumer : IConsumer<IEventsIntegrationRequest>
    {
        private readonly ILogger<EventsIntegrationRequestConsumer> _logger;
        private readonly IMapper _mapper;
        private readonly IEventsQueryService _queryService;

        public EventsIntegrationRequestConsumer(
            ILogger<EventsIntegrationRequestConsumer> logger,
            IMapper mapper,
            IEventsQueryService queryService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _queryService = queryService ?? throw new ArgumentNullException(nameof(queryService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IEventsIntegrationRequest> context)
        {
            if (context?.Message == null)
            {
                return;
            }

            var response = await HandleRequestAsync(context.Message);

            await context.RespondAsync(response);
        }


        private async Task<EventsRequestResponse> HandleRequestAsync(IEventsIntegrationRequest request)
        {
            // FilterIntegration is always set here. PagingRequest and UserContext are dereferenced
            // without null checks, so both must be present on the request.
            var query = new EventsBasicQuery
            {
                Cursor = request.PagingRequest.Cursor,
                Limit = request.PagingRequest.Limit,
                CreatedFrom = request.CreatedFrom,
                CreatedUntil = request.CreatedUntil,
                CredentialHolderId = request.CredentialHolderId,
                CredentialId = request.CredentialId,
                DeviceIds = request.DeviceId,
                FilterIntegration = true
            };
            var eventDomainQuery = _mapper.Map<EventsBasicQuery, EventsDomainBasicQuery>(query);
            // A null GrantedDivisions leaves DivisionIds null, and an empty one gives an empty
            // list. No access check rejects either case here.
            eventDomainQuery.DivisionIds = request.UserContext.GrantedDivisions?.Select(x => x.Key).ToList();
            // Fixed to the single ACE domain instead of the user's active domains.
            eventDomainQuery.DomainIds = new[] { "ACE" };

            var domainResult = await _queryService.QueryAsync(eventDomainQuery);
            var result = _mapper.Map<EventsDomainQueryResponse, EventsQueryResponse>(domainResult);
            return new EventsRequestResponse
            {
                PagingResponse = new PagingResponse(result.NextCursor),
                Events = result.Events.Select(x=>_mapper.Map<AmsEvent, Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent>(x)).ToList()
            };
        }
    }
}
