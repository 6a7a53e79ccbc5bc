/*
 * Runs the Events service as a generic host. Settings are bound and checked before the host
 * starts, and the message broker and the cleanup hosted service are registered on Microsoft's
 * service collection. Autofac then takes over as the container and receives the AutoMapper, events
 * and mediator modules. Main returns only when the host has shut down.
 */
using System.Threading.Tasks;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Ixdalin.Events.Api.Application.Services.EventCleanup;
using Ixdalin.Events.Api.Configuration;
using Ixdalin.Events.Api.Infrastructure.AutofacModules;
using Ixdalin.MessageBroker.Integration.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;

namespace Ixdalin.Events.Api
{
    internal static class Program
    {
        public static Task Main(string[] args) => CreateHostBuilder(args).Build().RunAsync();

        /// <summary>
        /// Settings come from appsettings.json beside the program, the environment and the command
        /// line; EventsApi holds the EventsApiOptions, MessageBroker the broker's address.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseContentRoot(System.AppContext.BaseDirectory)
                .UseServiceProviderFactory(new AutofacServiceProviderFactory())
                .UseSerilog((context, logger) => logger
                    .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
                    .WriteTo.Console())
                .ConfigureServices((context, services) =>
                {
                    // ValidateOnStart makes a value that breaks an EventsApiOptions data
                    // annotation stop the host's start with an OptionsValidationException, rather
                    // than failing when the options are first read. The cleanup tests depend on
                    // this.
                    services.AddOptions<EventsApiOptions>()
                        .Bind(context.Configuration.GetSection("EventsApi"))
                        .ValidateDataAnnotations()
                        .ValidateOnStart();
                    services.AddMessageBroker(new MessageBrokerConfiguration(), context.Configuration.GetSection("MessageBroker"));
                    services.AddHostedService<EventCleanupHostedService>();
                })
                .ConfigureContainer<ContainerBuilder>(builder =>
                {
                    builder.RegisterModule<AutoMapperModule>();
                    builder.RegisterModule<EventsModule>();
                    builder.RegisterModule<MediatorModule>();
                });
    }
}
