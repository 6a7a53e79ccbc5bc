// Stand-in for MassTransit's Autofac integration: consumers and request clients are added through
// MassTransit's own registration, and endpoints configure them from the Autofac container.
using System;
using Autofac;

namespace MassTransit.AutofacIntegration
{
    public interface IContainerBuilderConfigurator
    {
        void AddConsumer<T>() where T : class, IConsumer;
        void AddRequestClient<T>() where T : class;
    }

    public class ContainerBuilderConfigurator : IContainerBuilderConfigurator
    {
        private readonly IBusRegistrationConfigurator _configurator;

        public ContainerBuilderConfigurator(IBusRegistrationConfigurator configurator)
        {
            _configurator = configurator;
        }

        public void AddConsumer<T>() where T : class, IConsumer => _configurator.AddConsumer<T>();

        public void AddRequestClient<T>() where T : class => _configurator.AddRequestClient<T>();
    }

    public static class AutofacReceiveEndpointExtensions
    {
        public static void ConfigureConsumer<T>(this IReceiveEndpointConfigurator configurator,
            IComponentContext context, Action<IConsumerConfigurator<T>> configure = null)
            where T : class, IConsumer
        {
            configurator.ConfigureConsumer(context.Resolve<IBusRegistrationContext>(), configure);
        }
    }
}
