/*
 * Registers AutoMapper with Autofac: one MapperConfiguration built from EventsProfile, and one
 * IMapper created from it, both shared container-wide.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Ixdalin.Events.Api.Infrastructure.AutoMapper;
using AutoMap = AutoMapper;

namespace Ixdalin.Events.Api.Infrastructure.AutofacModules
{
    /// <summary>
    ///     The module for auto-mapper.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class AutoMapperModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            // AutoActivate builds the configuration when the container is built. Exceptions thrown
            // while creating the profile's maps therefore surface at startup rather than on the
            // first mapping.
            builder.Register(_ => new AutoMap.MapperConfiguration(
                     cfg => { cfg.AddProfile(new EventsProfile()); }))
                   .AutoActivate()
                   .AsSelf()
                   .SingleInstance();
            // The mapper is resolved from the single configuration above, so every consumer shares
            // the same maps.
            builder.Register(ctx => ctx.Resolve<AutoMap.MapperConfiguration>().CreateMapper())
                   .As<AutoMap.IMapper>()
                   .SingleInstance();
        }
    }
}
