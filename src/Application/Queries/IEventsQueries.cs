/*
 * Declares two asynchronous query overloads, one taking a basic query and one taking a full
 * events-domain query, both returning the same response type.
 */
using Ixdalin.Events.Api.Application.Queries.Models;

using Dapper;

using Microsoft.Data.SqlClient;

using Serilog;

using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Queries
{
    internal interface IEventsQueries
    {
        Task<EventsDomainQueryResponse> QueryAsync(EventsDomainBasicQuery query);
        Task<EventsDomainQueryResponse> QueryAsync(EventsDomainQuery query);
    }
}
