/*
 * Builds and runs the SQL for paged event reads. Each public QueryAsync turns the filters that are
 * set on its query into fixed WHERE clauses and an anonymous parameter object. It then hands both
 * to QueryPageAsync, which adds the domain and cursor clauses, joins everything with AND and runs
 * the query through Dapper on a new connection. Filter values reach the database only as
 * parameters. Pages follow eventno downward, and the cursor is the last eventno of the previous
 * page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Ixdalin.Events.Api.Application.Queries.Models;
using Ixdalin.Events.Api.Application.Services.ConnectionString;
using Ixdalin.Events.Api.Application.Services.EventTypes;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Infrastructure.Repositories;

namespace Ixdalin.Events.Api.Application.Queries
{
    /// <summary>
    /// Reads stored events, newest first, one page after the cursor at a time.
    /// </summary>
    internal class EventsQueries : IEventsQueries
    {
        private readonly IConnectionStringProvider _connectionStringProvider;
        private readonly IEventTypesService _eventTypesService;

        public EventsQueries(IConnectionStringProvider connectionStringProvider, IEventTypesService eventTypesService)
        {
            _connectionStringProvider = connectionStringProvider;
            _eventTypesService = eventTypesService;
        }

        public async Task<EventsDomainQueryResponse> QueryAsync(EventsDomainBasicQuery query)
        {
            var conditions = new List<string>();
            // A null or empty list adds no clause, because null?.Count > 0 is false.
            AddCondition(conditions, query.DeviceIds?.Count > 0, "deviceid = ANY(@DeviceIds)");
            AddCondition(conditions, query.CredentialHolderId != null, "personid = @CredentialHolderId");
            AddCondition(conditions, query.CredentialId != null, "credentialid = @CredentialId");
            AddCondition(conditions, query.CreatedFrom.HasValue, "creationtime >= @CreatedFrom");
            AddCondition(conditions, query.CreatedUntil.HasValue, "creationtime <= @CreatedUntil");
            // The types are fetched on every call, and only when FilterIntegration is set. If the
            // service lists no integration types, the clause matches no rows.
            var eventTypeIds = query.FilterIntegration
                ? (await _eventTypesService.GetIntegrationEventTypeIdsAsync()).ToArray()
                : null;
            AddCondition(conditions, query.FilterIntegration, "eventtypeid = ANY(@EventTypeIds)");

            // The same conditions list goes on to QueryPageAsync, which appends to it before
            // building the SQL.
            return await QueryPageAsync(query, conditions, new
            {
                DeviceIds = query.DeviceIds?.ToArray(),
                query.CredentialHolderId,
                query.CredentialId,
                query.CreatedFrom,
                query.CreatedUntil,
                EventTypeIds = eventTypeIds
            });
        }

        /// <summary>
        /// Names match case-insensitively on any part of the stored value; TimeSlotMode is not
        /// read here.
        /// </summary>
        public Task<EventsDomainQueryResponse> QueryAsync(EventsDomainQuery query)
        {
            var conditions = new List<string>();
            AddCondition(conditions, query.EventGuids?.Count > 0, "eventguid = ANY(@EventGuids)");
            AddCondition(conditions, query.DeviceIds?.Count > 0, "deviceid = ANY(@DeviceIds)");
            AddCondition(conditions, query.EventTypeIds?.Count > 0, "eventtypeid = ANY(@EventTypeIds)");
            // Event numbers are compared as text with externid, and only within domain 'ACE'.
            // ExternIds below holds their ToString forms, so event number 42 matches externid
            // '42'.
            AddCondition(conditions, query.EventNumbers?.Count > 0, "domainid = 'ACE' AND externid = ANY(@ExternIds)");
            AddCondition(conditions, query.FromDateTime.HasValue, "creationtime >= @FromDateTime");
            AddCondition(conditions, query.UntilDateTime.HasValue, "creationtime <= @UntilDateTime");
            // Only non-empty names add a clause. Each one becomes a case-insensitive containment
            // test on its column.
            AddContains(conditions, query.Firstname, "personfirstname", "Firstname");
            AddContains(conditions, query.Lastname, "personlastname", "Lastname");
            AddContains(conditions, query.PersonNo, "personno", "PersonNo");
            AddContains(conditions, query.CardNo, "credentialno", "CardNo");
            AddContains(conditions, query.UserName, "username", "UserName");
            AddContains(conditions, query.DeviceName, "devicename", "DeviceName");
            AddContains(conditions, query.AreaName, "areaname", "AreaName");

            return QueryPageAsync(query, conditions, new
            {
                EventGuids = query.EventGuids?.ToArray(),
                DeviceIds = query.DeviceIds?.ToArray(),
                EventTypeIds = query.EventTypeIds?.ToArray(),
                ExternIds = query.EventNumbers?.Select(n => n.ToString()).ToArray(),
                query.FromDateTime,
                query.UntilDateTime,
                query.Firstname,
                query.Lastname,
                query.PersonNo,
                query.CardNo,
                query.UserName,
                query.DeviceName,
                query.AreaName
            });
        }

        /// <summary>
        /// Collects a clause only when its filter is set. The list order becomes the order of the
        /// AND terms.
        /// </summary>
        private static void AddCondition(List<string> conditions, bool applies, string condition)
        {
            if (applies)
            {
                conditions.Add(condition);
            }
        }

        /// <summary>
        /// The column is written straight into the SQL, so it must be one of the fixed column
        /// names; the value is passed as a parameter. strpos tests containment without LIKE, so %
        /// and _ in the value match literally. For example, "ann" finds "Hannah" once both sides
        /// are lowered.
        /// </summary>
        private static void AddContains(List<string> conditions, string value, string column, string parameter) =>
            AddCondition(conditions, !string.IsNullOrEmpty(value), $"strpos(lower({column}), lower(@{parameter})) > 0");

        /// <summary>
        /// Reads one event more than the limit to learn whether a further page follows.
        /// </summary>
        private async Task<EventsDomainQueryResponse> QueryPageAsync(DomainPagedQuery query, List<string> conditions, object filter)
        {
            // A null DomainIds puts no limit on domains, but an empty list adds the clause and
            // matches nothing.
            AddCondition(conditions, query.DomainIds != null, "domainid = ANY(@DomainIds)");
            // With the rows in descending order, eventno < @Cursor keeps only the events after the
            // cursor. The last event of the previous page is therefore not repeated.
            AddCondition(conditions, query.Cursor.HasValue, "eventno < @Cursor");
            var parameters = new DynamicParameters(filter);
            // The filter properties and the paging values go into one parameter set. With Limit
            // 50, Take is 51.
            parameters.AddDynamicParams(new { DomainIds = query.DomainIds?.ToArray(), query.Cursor, Take = query.Limit + 1 });
            // With no conditions, the query reads the newest Take rows of the whole table.
            var sql = "SELECT * FROM events"
                      + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty)
                      + " ORDER BY eventno DESC LIMIT @Take";

            // A new connection is opened for each call and disposed when the method returns.
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);
            var events = (await connection.QueryAsync<AmsEvent>(sql, parameters)).ToList();
            // NextCursor is set only when the extra row came back. For example, Limit 2 with rows
            // 9, 8, 7 gives the page 9, 8 and the cursor 8, and the next call asks for eventno <
            // 8. Limit 0 reads one row, keeps none and gives no cursor.
            var page = events.Take(query.Limit).ToList();
            return new EventsDomainQueryResponse
            {
                Events = page,
                NextCursor = events.Count > page.Count && page.Count > 0 ? page[^1].EventNo : null
            };
        }
    }
}
