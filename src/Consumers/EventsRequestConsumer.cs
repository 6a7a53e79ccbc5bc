/*
 * Answers event query requests from the bus. Consume passes each message to HandleRequestAsync and
 * always sends its result back as the reply. HandleRequestAsync maps the request to a domain
 * query, scopes it to the caller's granted divisions and active domains, runs it through the query
 * service and maps the result back to contract types. Any exception is logged and turned into an
 * empty page, so the requester gets a normal reply rather than a fault.
 */
using AutoMapper;
using Ixdalin.Events.Api.Application.Queries;
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Api.Extensions;
using Ixdalin.Events.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Events;
using MassTransit;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AmsEvent = Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent;

namespace Ixdalin.Events.Api.Consumers
{
    internal class EventsRequestConsumer : IConsumer<IEventsRequest>
    {
        private readonly ILogger<EventsRequestConsumer> _logger;
        private readonly IEventsQueryService _queryService;
        private readonly IMapper _mapper;

        public EventsRequestConsumer(ILogger<EventsRequestConsumer> logger, IMapper mapper,
            IEventsQueryService queryService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _queryService = queryService ?? throw new ArgumentNullException(nameof(queryService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IEventsRequest> context)
        {
            // A missing message gets no reply at all.
            if (context?.Message == null) return;

            var response = await HandleRequestAsync(context.Message).ConfigureAwait(false);

            await context.RespondAsync(response).ConfigureAwait(false);
        }

        private async Task<EventsRequestResponse> HandleRequestAsync(IEventsRequest request)
        {
            EventsRequestResponse result;

            try
            {
                var queryParameters = _mapper.Map<EventsDomainQuery>(request);
                // Division ids are the keys of the granted divisions. If there is no user context
                // or grant list, the list is empty rather than null.
                queryParameters.DivisionIds =
                    request.UserContext?.GrantedDivisions?.Select(x => x.Key).ToList() ?? new List<string>();
                // This stays null when there is no user context.
                queryParameters.DomainIds = request.UserContext?.GetActiveDomainIds();
                var queryResponse = await _queryService.QueryAsync(queryParameters).ConfigureAwait(false);

                var response = _mapper.Map<EventsQueryResponse>(queryResponse);

                // Each event is mapped to the payload AmsEvent, as the alias above selects, not to
                // the domain type.
                result = new EventsRequestResponse
                {
                    PagingResponse = new PagingResponse(response.NextCursor),
                    Events = response.Events.Select(x => _mapper.Map<AmsEvent>(x)).ToList()
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                // A null cursor and an empty list are returned so the reply has the same shape as
                // a successful page.
                result = new EventsRequestResponse
                {
                    PagingResponse = new PagingResponse(null),
                    Events = Enumerable.Empty<AmsEvent>().ToList()
                };
            }

            return result;
        }
    }
}
