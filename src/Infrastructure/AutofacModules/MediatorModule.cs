/*
 * Wires MediatR into Autofac. It registers the library's own types, this assembly's request and
 * notification handlers, the generic identified-command handler and FluentValidation validators.
 * It also registers a ServiceFactory that MediatR resolves through, and logging and validation
 * pipeline behaviors that wrap every request.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Autofac;
using Ixdalin.Events.Api.Application.Behaviors;
using Ixdalin.Events.Api.Application.Commands;
using FluentValidation;
using MediatR;

namespace Ixdalin.Events.Api.Infrastructure.AutofacModules
{
    /// <summary>
    ///     The module for MediatR and Behaviors.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class MediatorModule : Autofac.Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(IMediator).GetTypeInfo().Assembly)
                   .AsImplementedInterfaces();

            builder.RegisterAssemblyTypes(ThisAssembly)
                   .AsClosedTypesOf(typeof(IRequestHandler<,>));
            // The scan above skips open generic handlers.
            builder.RegisterGeneric(typeof(IdentifiedCommandHandler<,>))
                   .As(typeof(IRequestHandler<,>));

            builder.RegisterAssemblyTypes(ThisAssembly)
                   .AsClosedTypesOf(typeof(INotificationHandler<>));

            // Register all validators
            builder.RegisterAssemblyTypes(ThisAssembly)
                   .Where(t => t.IsClosedTypeOf(typeof(IValidator<>)))
                   .AsImplementedInterfaces();

            // Resolves IComponentContext inside the delegate instead of capturing the registration
            // context, which Autofac does not allow to be used after that resolution ends.
            // Unregistered types yield null rather than throwing.
            builder.Register<ServiceFactory>(context =>
            {
                var c = context.Resolve<IComponentContext>();

                return t => c.TryResolve(t, out var o) ? o : null;
            });

            // Each behavior is open generic, so it closes over and wraps every request/response
            // pair.
            builder.RegisterGeneric(typeof(LoggingBehavior<,>))
                   .As(typeof(IPipelineBehavior<,>));

            builder.RegisterGeneric(typeof(ValidatorBehavior<,>))
                   .As(typeof(IPipelineBehavior<,>));
        }
    }
}
