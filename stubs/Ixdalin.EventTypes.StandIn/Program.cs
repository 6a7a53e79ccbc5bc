// Stand-in for the system's event-types service: answers IEventTypesRequest over RabbitMQ with the
// event types listed in event-types.json beside the program (id, domain, tags).
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Ixdalin.EventTypes.StandIn
{
    public class EventTypesRequestConsumer : IConsumer<IEventTypesRequest>
    {
        public static readonly string DataFile = Path.Combine(AppContext.BaseDirectory, "event-types.json");

        public async Task Consume(ConsumeContext<IEventTypesRequest> context)
        {
            var eventTypes = JsonSerializer.Deserialize<EventType[]>(await File.ReadAllTextAsync(DataFile),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            await context.RespondAsync<IEventTypesResponse>(new { EventTypes = eventTypes });
        }
    }

    public static class Program
    {
        /// <summary>
        /// Settings: MessageBroker:Host, :Username and :Password, as the Events service reads them.
        /// </summary>
        public static Task Main(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((context, services) => services.AddMassTransit(x =>
                {
                    x.AddConsumer<EventTypesRequestConsumer>();
                    x.UsingRabbitMq((registration, cfg) =>
                    {
                        var settings = context.Configuration.GetSection("MessageBroker");
                        cfg.Host(settings["Host"] ?? "localhost", "/", h =>
                        {
                            h.Username(settings["Username"] ?? "guest");
                            h.Password(settings["Password"] ?? "guest");
                        });
                        cfg.ReceiveEndpoint("event-types-stand-in", e => e.ConfigureConsumer<EventTypesRequestConsumer>(registration));
                    });
                }))
                .Build()
                .RunAsync();
    }
}
