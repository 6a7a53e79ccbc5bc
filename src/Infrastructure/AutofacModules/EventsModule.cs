/*
 * Registers the events service's components with Autofac. These cover query, event type, pipeline,
 * publishing, cleanup, masking, culture and connection-string services, plus the repository,
 * request manager and queries. It also registers two event-processing strategies, six pipeline
 * actions and an assembly scan. Unless stated otherwise, a registration uses Autofac's default
 * lifetime of a new instance per resolution. The few singletons and per-scope registrations decide
 * what state components can share.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Ixdalin.Ace.Hosting.Configuration;
using Ixdalin.Events.Api.Application.Queries;
using Ixdalin.Events.Api.Application.Services.ConnectionString;
using Ixdalin.Events.Api.Application.Services.EventCleanup;
using Ixdalin.Events.Api.Application.Services.EventPipeline;
using Ixdalin.Events.Api.Application.Services.EventPipeline.Actions;
using Ixdalin.Events.Api.Application.Services.EventPublisher;
using Ixdalin.Events.Api.Application.Services.EventStrategies;
using Ixdalin.Events.Api.Application.Services.EventTypes;
using Ixdalin.Events.Api.Application.Services.Masker;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Infrastructure.Idempotency;
using Ixdalin.Events.Infrastructure.Repositories;

namespace Ixdalin.Events.Api.Infrastructure.AutofacModules
{
    /// <summary>
    ///     The module for modules/services.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class EventsModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AceCultureProvider>()
                   .As<ICultureProvider>();
            builder.RegisterType<Base64CursorTransform>()
                   .As<ICursorTransform>();
            builder.RegisterType<EventsQueryService>()
                   .As<IEventsQueryService>();
            builder.RegisterType<EventTypesService>()
                   .As<IEventTypesService>();
            builder.RegisterType<EventPipelineService>()
                   .As<IEventPipelineService>();
            // One publisher instance serves the whole container, so any state it holds is shared
            // by every consumer and scope.
            builder.RegisterType<EventPublisherService>()
                   .As<IEventPublisherService>()
                   .SingleInstance();
            builder.RegisterType<EventCleanupService>()
                   .As<IEventCleanupService>();
            builder.RegisterType<ConnectionStringProvider>()
                   .As<IConnectionStringProvider>();
            // The repository, request manager and queries are shared within one lifetime scope.
            // Components resolved in the same scope work on the same instances, while another
            // scope gets its own.
            builder.RegisterType<EventRepository>()
                   .As<IEventRepository>()
                   .InstancePerLifetimeScope();
            builder.RegisterType<RequestManager>()
                   .As<IRequestManager>()
                   .InstancePerLifetimeScope();
            // Both strategies are registered under IEventProcessingStrategy and arrive together in
            // AcsEventConsumer, which picks the first that accepts a message's type.
            builder.RegisterType<AcsEventStrategy>()
                   .As<IEventProcessingStrategy>();
            builder.RegisterType<EventSpecificationStrategy>()
                   .As<IEventProcessingStrategy>();
            builder.RegisterType<EventMasker>()
                   .As<IEventMasker>();
            builder.RegisterType<EventsQueries>()
                   .As<IEventsQueries>()
                   .InstancePerLifetimeScope();
            // The six IPipelineAction registrations are resolved together as a collection. Only
            // AceEventFilterPipelineAction is a singleton, so its state lives as long as the
            // container while the others are created per resolution.
            builder.RegisterType<FilterExpiredPipelineAction>()
                   .As<IPipelineAction>();
            builder.RegisterType<TransformationPipelineAction>()
                   .As<IPipelineAction>();
            builder.RegisterType<AceEventFilterPipelineAction>()
                   .As<IPipelineAction>()
                   .SingleInstance();
            builder.RegisterType<FilterDuplicatesPipelineAction>()
                   .As<IPipelineAction>();
            builder.RegisterType<RepositoryPipelineAction>()
                   .As<IPipelineAction>();
            builder.RegisterType<NotificationPipelineAction>()
                   .As<IPipelineAction>();

            // Only the types in this assembly that implement IEventTransformer are taken, each under
            // all its interfaces; the types registered above implement none, so none is registered
            // twice.
            builder.RegisterAssemblyTypes(ThisAssembly)
                   .AsImplementedInterfaces()
                   .As<IEventTransformer>();
        }
    }
}
