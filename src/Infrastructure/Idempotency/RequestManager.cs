/*
 * Keeps handled command ids in the requests table, opening a new connection for each call.
 * ExistAsync checks for an id, CreateRequestForCommandAsync inserts one with the command type's
 * name and the UTC time, and DeleteRequestAsync removes one.
 */
using System;
using System.Threading.Tasks;
using Dapper;
using Ixdalin.Events.Api.Application.Services.ConnectionString;
using Ixdalin.Events.Infrastructure.Repositories;

namespace Ixdalin.Events.Infrastructure.Idempotency
{
    /// <summary>
    /// Keeps the ids of the commands already handled in the requests table.
    /// </summary>
    internal class RequestManager : IRequestManager
    {
        private readonly IConnectionStringProvider _connectionStringProvider;

        public RequestManager(IConnectionStringProvider connectionStringProvider)
        {
            _connectionStringProvider = connectionStringProvider;
        }

        public async Task<bool> ExistAsync(Guid id)
        {
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);
            // EXISTS always returns one boolean row, so the result is true or false.
            return await connection.ExecuteScalarAsync<bool>(
                "SELECT EXISTS (SELECT 1 FROM requests WHERE id = @Id)", new { Id = id });
        }

        public async Task CreateRequestForCommandAsync<T>(Guid id)
        {
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);
            await connection.ExecuteAsync(
                "INSERT INTO requests (id, name, time) VALUES (@Id, @Name, @Time)",
                new { Id = id, Name = typeof(T).Name, Time = DateTimeOffset.UtcNow });
        }

        public async Task DeleteRequestAsync(Guid id)
        {
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);
            // Deleting an id that is not stored removes nothing and raises no error.
            await connection.ExecuteAsync("DELETE FROM requests WHERE id = @Id", new { Id = id });
        }
    }
}
