/*
 * Declares the same two asynchronous query overloads as the events queries contract, one for basic
 * queries and one for full queries, both returning events-domain responses.
 */
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Infrastructure.Repositories;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Queries
{
    internal interface IEventsQueryService
    {
        Task<EventsDomainQueryResponse> QueryAsync(EventsDomainBasicQuery query);
        Task<EventsDomainQueryResponse> QueryAsync(EventsDomainQuery query);
    }
}
