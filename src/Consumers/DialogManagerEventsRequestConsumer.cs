/*
 * Answers dialog-manager event requests over MassTransit request/response. The request is mapped
 * to a domain query, narrowed to the divisions the user may see and to the active domains, and run
 * through the events query service. The result is mapped back to broker AmsEvent payloads with a
 * paging cursor. Any exception, including a denied division, is logged and turned into an empty
 * page with a null cursor, so the requester always gets a reply.
 */
using System;
using System.Collections.Generic;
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
    internal class DialogManagerEventsRequestConsumer : IConsumer<IDialogManagerEventsRequest>
    {
        private readonly ILogger<DialogManagerEventsRequestConsumer> _logger;
        private readonly IEventsQueryService _queryService;
        private readonly IMapper _mapper;

        public DialogManagerEventsRequestConsumer(
            ILogger<DialogManagerEventsRequestConsumer> logger,
            IMapper mapper,
            IEventsQueryService queryService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _queryService = queryService ?? throw new ArgumentNullException(nameof(queryService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IDialogManagerEventsRequest> context)
        {
            if (context?.Message == null)
            {
                return;
            }

            var response = await HandleRequestAsync(context.Message);

            await context.RespondAsync(response);
        }

        private async Task<EventsRequestResponse> HandleRequestAsync(IDialogManagerEventsRequest request)
        {
            // Every exception is caught here so that Consume still reaches RespondAsync. The
            // caller receives the same empty page for a denied request as for an empty result.
            try
            {
                var query = _mapper.Map<IDialogManagerEventsRequest, EventsDomainQuery>(request);
                // GetDivisionIds runs first and throws when UserContext is null, because the
                // division list is then empty. By the next line UserContext is therefore non-null.
                query.DivisionIds = GetDivisionIds(request);
                query.DomainIds = request.UserContext?.GetActiveDomainIds();
                var response = await _queryService.QueryAsync(query);
                var eventDomainResponse = _mapper.Map<EventsDomainQueryResponse, EventsQueryResponse>(response);

                return new EventsRequestResponse
                {
                    PagingResponse = new PagingResponse(eventDomainResponse.NextCursor),
                    Events = eventDomainResponse.Events.Select(x => _mapper.Map<AmsEvent, Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent>(x)).ToList()
                };
            } catch (Exception exception)
            {
                _logger.LogError(exception, exception.Message);
                return new EventsRequestResponse
                {
                    PagingResponse = new PagingResponse(null),
                    Events = Enumerable.Empty<Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent>().ToList()
                };
            }
            
        }

        /// <summary>
        /// Returns the granted division keys, or only the requested one if it is among them.
        /// Example: with D1 and D2 granted, a blank or whitespace DivisionId yields [D1, D2], " D2
        /// " is trimmed and yields [D2], and D3 throws UnauthorizedAccessException. Having no
        /// granted divisions throws whatever was requested.
        /// </summary>
        private IReadOnlyList<string> GetDivisionIds(IDialogManagerEventsRequest request)
        {
            var divisionIds = request.UserContext?.GrantedDivisions?.Select(x => x.Key).ToList() ??
                              new List<string>();
            if (divisionIds.Count == 0)
            {
                throw new UnauthorizedAccessException("No divisions are assigned for the user");
            }

            var requestedDivisionId = request?.DivisionId?.Trim();
            if (string.IsNullOrEmpty(requestedDivisionId))
            {
                return divisionIds;
            }

            // The check uses exact, case-sensitive string equality, so "d2" does not match a
            // granted "D2".
            if (!divisionIds.Contains(requestedDivisionId))
            {
                throw new UnauthorizedAccessException($"User does not have access to {requestedDivisionId}");
            }

            return new[] { requestedDivisionId };
        }
    }
}
