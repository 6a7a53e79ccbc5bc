/*
 * Sets up the message bus. ConfigureContainer registers a request client and seven consumers in
 * the container. ConfigureEndpoints then resolves those consumers from the component context and
 * binds them to two receive endpoints, so any consumer configured there must first have been added
 * in ConfigureContainer. Event-ingesting consumers share the named queue and process one message
 * at a time each. Query-style consumers sit on a second endpoint and allow up to ten concurrent
 * messages each.
 */
using Autofac;
using Ixdalin.Events.Api.Consumers;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using Ixdalin.MessageBroker.Integration.Configuration;
using MassTransit;
using MassTransit.AutofacIntegration;
using MassTransit.RabbitMqTransport;

namespace Ixdalin.Events.Api.Configuration
{
    internal class MessageBrokerConfiguration : IMessageBrokerConfiguration
    {
        public void ConfigureContainer(IContainerBuilderConfigurator config)
        {
            config.AddRequestClient<IEventTypesRequest>();
            config.AddConsumer<AcsEventConsumer>();
            config.AddConsumer<PublishEventCommandConsumer>();
            config.AddConsumer<EventsRequestConsumer>();
            config.AddConsumer<DialogManagerEventsRequestConsumer>();
            config.AddConsumer<EventsLegacyRequestConsumer>();
            config.AddConsumer<EventsIntegrationRequestConsumer>();
            config.AddConsumer<VersionConsumer>();
        }

        public void ConfigureEndpoints(IComponentContext context, IRabbitMqBusFactoryConfigurator config)
        {
            // The broker may deliver up to 20 unacknowledged messages per endpoint before any are
            // processed.
            config.PrefetchCount = 20;
            config.ReceiveEndpoint("ams-events-api-queue", ec =>
            {
                // A limit of one per consumer means each of these two consumers handles its
                // messages one after another.
                ec.ConfigureConsumer<AcsEventConsumer>(context, c => { c.UseConcurrentMessageLimit(1); });
                ec.ConfigureConsumer<PublishEventCommandConsumer>(context, c => { c.UseConcurrentMessageLimit(1); });
            });

            // This endpoint has no queue name given, so the bus generates one for it.
            config.ReceiveEndpoint(ec =>
            {
                ec.ConfigureConsumer<EventsRequestConsumer>(context, c => { c.UseConcurrentMessageLimit(10); });
                ec.ConfigureConsumer<DialogManagerEventsRequestConsumer>(context,
                    c => { c.UseConcurrentMessageLimit(10); });
                ec.ConfigureConsumer<EventsIntegrationRequestConsumer>(context,
                    c => { c.UseConcurrentMessageLimit(10); });
                ec.ConfigureConsumer<EventsLegacyRequestConsumer>(context,
                    c => { c.UseConcurrentMessageLimit(10); });
                // No concurrency limit is set here, so VersionConsumer uses the endpoint's
                // default.
                ec.ConfigureConsumer<VersionConsumer>(context);
            });
        }
    }
}
