/*
 * Tests event cleanup against a real PostgreSQL database. Each test inserts events whose type id
 * holds their age in days and whose creation time is that many days ago, so the surviving type ids
 * show which ages were kept. Two tests start the whole host and watch the scheduled job, two call
 * IEventCleanupService.CleanupAsync directly with size and count limits, and one checks that an
 * out-of-range setting stops the start. The Collection attribute puts this class in the same xUnit
 * collection as IngestionTests, so the two never run in parallel.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Ixdalin.Events.Api.Application.Services.EventCleanup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Npgsql;
using Xunit;

namespace Ixdalin.Events.Api.Tests
{
    [Collection(nameof(ServiceCollection))]
    public class CleanupTests
    {
        private const string Database = "events_cleanup_test";

        private static async Task<NpgsqlConnection> NewDatabaseWithEventsAgedAsync(params int[] ages)
        {
            await ServiceFixture.CreateDatabaseAsync(Database);
            var connection = new NpgsqlConnection(ServiceFixture.ConnectionString(Database));
            // Inserts one row per age, with the age as event type id, creationtime set to now
            // minus that many days, and an empty JSON list as properties. For example, ages 1 and
            // 40 give two rows created 1 and 40 days ago.
            await connection.ExecuteAsync(
                @"INSERT INTO events (eventguid, domainid, eventtypeid, creationtime, properties)
                  SELECT gen_random_uuid(), 'IP', age::text, now() - make_interval(days => age), '[]'
                  FROM unnest(@ages) AS age", new { ages });
            return connection;
        }

        /// <summary>
        /// Casts the type ids back to numbers and sorts them ascending, so assertions compare ages
        /// in order.
        /// </summary>
        private static Task<int[]> AgesAsync(NpgsqlConnection connection) =>
            connection.QueryAsync<int>("SELECT eventtypeid::int FROM events ORDER BY 1").ContinueWith(t => t.Result.ToArray());

        /// <summary>
        /// Runs the cleanup once through a host that is built but never started. Only the percent
        /// and count limits vary between tests, and the other arguments stay fixed.
        /// </summary>
        private static Task CleanupAsync(int maxDbPercent, int maxDbEvents) =>
            ServiceFixture.BuildService(Database).Services.GetRequiredService<IEventCleanupService>()
                .CleanupAsync(9999, maxDbPercent, maxDbEvents, 3, 30, CancellationToken.None);

        [Fact]
        public async Task CleanupJob_RemovesEventsOlderThanDaysToKeep()
        {
            await using var connection = await NewDatabaseWithEventsAgedAsync(1, 40, 2, 31, 50);
            // With DaysToKeep=30, ages 1, 40, 2, 31 and 50 should lose 40, 31 and 50.
            using var host = ServiceFixture.BuildService(Database, "--EventsApi:ExpireFrequency=1", "--EventsApi:DaysToKeep=30");
            await host.StartAsync();
            try
            {
                // Polls because the job's first run time is not known. Once two rows remain, the
                // test checks which two they are.
                await ServiceFixture.UntilAsync(() => AgesAsync(connection).Result.Length == 2);
                Assert.Equal(new[] { 1, 2 }, await AgesAsync(connection));
            }
            finally
            {
                await host.StopAsync();
            }
        }

        [Fact]
        public async Task CleanupJob_WithExpireTime_RunsOnlyWhenTheLocalTimeReachesIt()
        {
            // Near the end of a minute, waits into the next one so the HH:mm expire time and the
            // host's run fall in the same minute. At second 55, for example, it waits 6 s.
            if (DateTime.Now.Second > 50)
            {
                await Task.Delay(TimeSpan.FromSeconds(61 - DateTime.Now.Second));
            }

            await using var connection = await NewDatabaseWithEventsAgedAsync(1, 40);
            // An expire time one hour ahead must leave both events. Then the current minute must
            // remove the 40-day-old event, leaving one.
            foreach (var (expireTime, remaining) in new[] { (DateTime.Now.AddHours(1), 2), (DateTime.Now, 1) })
            {
                using var host = ServiceFixture.BuildService(Database, $"--EventsApi:ExpireTime={expireTime:HH:mm}", "--EventsApi:DaysToKeep=30");
                await host.StartAsync();
                // Gives the host two seconds to act before it is stopped and the rows are counted.
                await Task.Delay(2000);
                await host.StopAsync();
                Assert.Equal(remaining, (await AgesAsync(connection)).Length);
            }
        }

        [Fact]
        public async Task Cleanup_KeepsTheNewestMaxDbEvents()
        {
            // Ages 10 down to 1, with the percent limit at 100 and the count limit at 4, so ages 1
            // to 4 must remain.
            await using var connection = await NewDatabaseWithEventsAgedAsync(Enumerable.Range(1, 10).Reverse().ToArray());

            await CleanupAsync(100, 4);

            Assert.Equal(new[] { 1, 2, 3, 4 }, await AgesAsync(connection));
        }

        [Fact]
        public async Task Cleanup_RemovesTheOldestEventsWhoseLiveDataIsOverMaxDbUsagePercent_Once()
        {
            await using var connection = await NewDatabaseWithEventsAgedAsync(Enumerable.Range(1, 3000).ToArray());
            // Pads every row with 1000 characters so the events table takes a measurable share of
            // the database.
            await connection.ExecuteAsync("UPDATE events SET properties = repeat('x', 1000)");
            // share is the percent of the database size taken by the rows. A share of 10.0, for
            // example, gives a limit of 5 below.
            var share = await connection.QuerySingleAsync<double>(
                "SELECT 100.0 * sum(pg_column_size(e.*)) / pg_database_size(current_database()) FROM events e");

            await CleanupAsync((int)(share / 2), 99999999);
            var ages = await AgesAsync(connection);
            await CleanupAsync((int)(share / 2), 99999999);

            // The first run must keep between a third and two thirds of the 3000 rows, all of them
            // the newest (ages 1 up to the count kept). The second run with the same limit must
            // remove nothing more.
            Assert.InRange(ages.Length, 1000, 2000);
            Assert.Equal(Enumerable.Range(1, ages.Length), ages);
            Assert.Equal(ages, await AgesAsync(connection));
        }

        [Fact]
        public async Task OutOfRangeSetting_StopsTheStart()
        {
            // 10000 lies outside the 0 to 9999 range that the options validation allows, so
            // StartAsync must throw.
            using var host = ServiceFixture.BuildService(Database, "--EventsApi:DaysToKeep=10000");

            var exception = await Assert.ThrowsAsync<OptionsValidationException>(() => host.StartAsync());

            Assert.Contains("Value for DaysToKeep must be between 0 and 9999.", exception.Message);
        }
    }
}
