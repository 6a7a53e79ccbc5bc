/*
 * Reads and writes the events table with Dapper, opening a new connection for each call.
 * ExistsAsync answers whether a guid is already stored. AddAsync inserts one event, taking each
 * value from the event's property of the same name.
 */
using System;
using System.Threading.Tasks;
using Dapper;
using Ixdalin.Events.Api.Application.Services.ConnectionString;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;

namespace Ixdalin.Events.Infrastructure.Repositories
{
    internal class EventRepository : IEventRepository
    {
        private readonly IConnectionStringProvider _connectionStringProvider;

        public EventRepository(IConnectionStringProvider connectionStringProvider)
        {
            _connectionStringProvider = connectionStringProvider;
        }

        public async Task<bool> ExistsAsync(Guid eventGuid)
        {
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);
            // EXISTS always returns one boolean row, so the result is true or false, never null.
            return await connection.ExecuteScalarAsync<bool>(
                "SELECT EXISTS (SELECT 1 FROM events WHERE eventguid = @EventGuid)", new { EventGuid = eventGuid });
        }

        public async Task AddAsync(AmsEvent ev)
        {
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);
            // Dapper binds each @name to the property of ev with that name. eventno and inserttime
            // are left out of the column list, so their values come from the table, not from the
            // event.
            await connection.ExecuteAsync(
                @"INSERT INTO events (eventguid, externid, domainid, eventtypeid, deviceid, devicename, deviceclientid,
                    personid, personlastname, personfirstname, personno, personclientid, credentialid, credentialno,
                    credentialclientid, username, workstationname, areaid, areaname, areaclientid, text, creationtime,
                    properties)
                  VALUES (@EventGuid, @ExternId, @DomainId, @EventTypeId, @DeviceId, @DeviceName, @DeviceClientId,
                    @PersonId, @PersonLastName, @PersonFirstName, @PersonNo, @PersonClientId, @CredentialId,
                    @CredentialNo, @CredentialClientId, @UserName, @WorkstationName, @AreaId, @AreaName,
                    @AreaClientId, @Text, @CreationTime, @Properties)", ev);
        }
    }
}
