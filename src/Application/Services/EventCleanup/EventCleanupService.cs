/*
 * Carries out one cleanup pass on a single connection. It calls DeleteOldestAsync three times,
 * each removing the oldest rows in batches of at most deletionSize: first bounded by age, then by
 * row count, then by the measured share of the database. The counts removed by each pass are
 * summed and logged once at the end.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Ixdalin.Events.Api.Application.Services.ConnectionString;
using Ixdalin.Events.Infrastructure.Repositories;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Events.Api.Application.Services.EventCleanup
{
    /// <summary>
    /// Removes, oldest first and in batches: the events older than the days to keep, then those
    /// past the most events allowed, then the share that brings the events under their most share
    /// of the database.
    /// </summary>
    internal class EventCleanupService : IEventCleanupService
    {
        private const string DeleteOldestSql =
            @"DELETE FROM events WHERE eventno IN
                (SELECT eventno FROM events WHERE creationtime < @Before ORDER BY creationtime, eventno LIMIT @Size)";

        private readonly IConnectionStringProvider _connectionStringProvider;
        private readonly ILogger<EventCleanupService> _logger;

        public EventCleanupService(IConnectionStringProvider connectionStringProvider, ILogger<EventCleanupService> logger)
        {
            _connectionStringProvider = connectionStringProvider;
            _logger = logger;
        }

        public async Task CleanupAsync(int daysToKeep, int maxDbPercent, int maxDbEvents, int deletionSize, int commandTimeout, CancellationToken cancellationToken)
        {
            await using var connection = EventsDatabase.Connect(_connectionStringProvider.ConnectionString);

            // For example, daysToKeep 30 removes the rows created before the current UTC time
            // minus 30 days. long.MaxValue puts no limit on how many go.
            var deleted = await DeleteOldestAsync(connection, DateTimeOffset.UtcNow.AddDays(-daysToKeep), long.MaxValue,
                deletionSize, commandTimeout, cancellationToken);

            // The count is taken after the age pass. If it is at or below maxDbEvents, the
            // difference is zero or less and nothing is deleted. DateTimeOffset.MaxValue lets any
            // row qualify.
            var count = await CountAsync(connection, commandTimeout, cancellationToken);
            deleted += await DeleteOldestAsync(connection, DateTimeOffset.MaxValue, count - maxDbEvents,
                deletionSize, commandTimeout, cancellationToken);

            // The events are measured by their live rows: the database keeps its size after a
            // delete, so a run right after one that removed events finds them under the share.
            var sizes = await connection.QuerySingleAsync<(long Count, long Events, long Database)>(new CommandDefinition(
                "SELECT count(*), coalesce(sum(pg_column_size(e.*)), 0), pg_database_size(current_database()) FROM events e",
                commandTimeout: commandTimeout, cancellationToken: cancellationToken));
            // Example: with maxDbPercent 50 and 1000 rows taking 600 MB of a 1000 MB database, the
            // target is 500 MB. So ceil(1000 × 100 / 600) = 167 rows go, reckoning the rows as
            // equal in size. Since Events must exceed the target, it is above zero and the
            // division is defined.
            var share = maxDbPercent / 100.0;
            if (sizes.Events > share * sizes.Database)
            {
                deleted += await DeleteOldestAsync(connection, DateTimeOffset.MaxValue,
                    (long)Math.Ceiling(sizes.Count * (sizes.Events - share * sizes.Database) / sizes.Events),
                    deletionSize, commandTimeout, cancellationToken);
            }

            _logger.LogInformation("Event cleanup removed {Deleted} events", deleted);
        }

        private static Task<long> CountAsync(IDbConnection connection, int commandTimeout, CancellationToken cancellationToken) =>
            connection.ExecuteScalarAsync<long>(new CommandDefinition("SELECT count(*) FROM events",
                commandTimeout: commandTimeout, cancellationToken: cancellationToken));

        /// <summary>
        /// Loops until count rows are gone or a batch deletes none. A count of zero or less runs no
        /// statement. Each batch asks for the smaller of deletionSize and the rows still to remove.
        /// A deletionSize of 0 deletes nothing and stops after the first batch.
        /// </summary>
        private static async Task<long> DeleteOldestAsync(IDbConnection connection, DateTimeOffset before, long count,
            int deletionSize, int commandTimeout, CancellationToken cancellationToken)
        {
            long deleted = 0;
            while (deleted < count)
            {
                var batch = await connection.ExecuteAsync(new CommandDefinition(DeleteOldestSql,
                    new { Before = before, Size = Math.Min(deletionSize, count - deleted) },
                    commandTimeout: commandTimeout, cancellationToken: cancellationToken));
                if (batch == 0)
                {
                    break;
                }

                deleted += batch;
            }

            return deleted;
        }
    }
}
