// Stand-in for the message-broker integration package: a service names its consumers and endpoints in
// an IMessageBrokerConfiguration, and AddMessageBroker builds the RabbitMQ bus from it with MassTransit,
// which starts the bus before the host's start returns, and stops it with the host.
using Autofac;
using MassTransit;
using MassTransit.AutofacIntegration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.MessageBroker.Integration.Configuration
{
    public interface IMessageBrokerConfiguration
    {
        void ConfigureContainer(IContainerBuilderConfigurator config);
        void ConfigureEndpoints(IComponentContext context, IRabbitMqBusFactoryConfigurator config);
    }

    public static class MessageBrokerServiceCollectionExtensions
    {
        /// <summary>
        /// Settings: Host, VirtualHost (default "/"), Username and Password of the RabbitMQ broker.
        /// </summary>
        public static IServiceCollection AddMessageBroker(this IServiceCollection services,
            IMessageBrokerConfiguration configuration, IConfiguration settings)
        {
            services.Configure<MassTransitHostOptions>(options => options.WaitUntilStarted = true);
            return services.AddMassTransit(x =>
            {
                configuration.ConfigureContainer(new ContainerBuilderConfigurator(x));
                x.UsingRabbitMq((context, cfg) =>
                {
                    cfg.Host(settings["Host"], settings["VirtualHost"] ?? "/", h =>
                    {
                        h.Username(settings["Username"]);
                        h.Password(settings["Password"]);
                    });
                    configuration.ConfigureEndpoints(context.GetRequiredService<IComponentContext>(), cfg);
                });
            });
        }
    }
}
