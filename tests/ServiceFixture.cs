/*
 * Starts the service host against a freshly recreated PostgreSQL database, alongside a RabbitMQ
 * client bus. Tests use that bus to publish commands and send requests. The bus's handlers queue
 * the events, version facts and publish-command faults the service emits, so tests can poll them
 * with UntilAsync. The database is created first and the client bus is started before the host.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Ixdalin.EventTypes.StandIn;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using MassTransit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Npgsql;
using Xunit;
using AmsEventContract = Ixdalin.MessageBroker.Contracts.Payloads.AmsEvent;

namespace Ixdalin.Events.Api.Tests
{
    /// <summary>
    /// The service as Program starts it, against a new database on the local PostgreSQL and the local
    /// RabbitMQ, with a client bus that also runs the event-types stand-in and collects what the
    /// service publishes.
    /// </summary>
    public class ServiceFixture : IAsyncLifetime
    {
        public const string Database = "events_test";
        public IBusControl Bus { get; private set; }
        public IHost Host { get; private set; }
        /// <summary>
        /// These queues are filled concurrently by the bus handlers and read by the tests while the
        /// handlers are still running.
        /// </summary>
        public ConcurrentQueue<AmsEventContract> Published { get; } = new();
        public ConcurrentQueue<IVersionFact> VersionFacts { get; } = new();
        public ConcurrentQueue<Fault<IPublishEventCommand>> Faults { get; } = new();

        /// <summary>
        /// Takes the base connection string from appsettings.json in the output directory and swaps
        /// in the given database name.
        /// </summary>
        public static string ConnectionString(string database) =>
            new NpgsqlConnectionStringBuilder(new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build()["EventsApi:ConnectionString"])
            { Database = database }.ConnectionString;

        public static async Task CreateDatabaseAsync(string database)
        {
            // Connects to the postgres maintenance database, because a database cannot be dropped
            // while connected to it. FORCE ends any sessions still open on the test database.
            await using (var connection = new NpgsqlConnection(ConnectionString("postgres")))
            {
                await connection.ExecuteAsync($"DROP DATABASE IF EXISTS {database} WITH (FORCE)");
                await connection.ExecuteAsync($"CREATE DATABASE {database}");
            }

            // Drops pooled connections to the old database so the next connection opens a new
            // session on the recreated one.
            NpgsqlConnection.ClearAllPools();

            await using var events = new NpgsqlConnection(ConnectionString(database));
            // Loads the schema from schema.sql next to the test binaries.
            await events.ExecuteAsync(await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        }

        /// <summary>
        /// Passes the test connection string to the service as an extra command-line switch after
        /// any given arguments.
        /// </summary>
        public static IHost BuildService(string database, params string[] args) =>
            Program.CreateHostBuilder(args.Append($"--EventsApi:ConnectionString={ConnectionString(database)}").ToArray()).Build();

        public async Task InitializeAsync()
        {
            await CreateDatabaseAsync(Database);
            Bus = MassTransit.Bus.Factory.CreateUsingRabbitMq(cfg =>
            {
                cfg.Host("localhost", "/", h => { h.Username("guest"); h.Password("guest"); });
                cfg.ReceiveEndpoint("event-types-stand-in", e => e.Consumer<EventTypesRequestConsumer>());
                // An endpoint without a name gets a temporary queue. The handlers below receive
                // what the service publishes.
                cfg.ReceiveEndpoint(e =>
                {
                    e.Handler<AmsEventContract>(context => Task.Run(() => Published.Enqueue(context.Message)));
                    e.Handler<IVersionFact>(context => Task.Run(() => VersionFacts.Enqueue(context.Message)));
                    e.Handler<Fault<IPublishEventCommand>>(context => Task.Run(() => Faults.Enqueue(context.Message)));
                });
            });
            await Bus.StartAsync();
            Host = BuildService(Database);
            await Host.StartAsync();
        }

        public async Task DisposeAsync()
        {
            // The host stops before the bus so that the bus is still running while the service
            // shuts down.
            await Host.StopAsync();
            await Bus.StopAsync();
        }

        public async Task<T> QueryAsync<T>(string sql, object parameters = null)
        {
            await using var connection = new NpgsqlConnection(ConnectionString(Database));
            // QuerySingleAsync throws unless the query returns exactly one row.
            return await connection.QuerySingleAsync<T>(sql, parameters);
        }

        /// <summary>
        /// Waits until the condition holds, at most 20 seconds.
        /// </summary>
        public static async Task UntilAsync(Func<bool> condition)
        {
            // Polls every 100 ms, up to 200 times, then checks once more. A condition that never
            // holds therefore fails the test through the assertion.
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(condition());
        }
    }

    /// <summary>
    /// Every test class tagged with this collection shares one ServiceFixture, and their tests do
    /// not run in parallel with each other.
    /// </summary>
    [CollectionDefinition(nameof(ServiceCollection))]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
