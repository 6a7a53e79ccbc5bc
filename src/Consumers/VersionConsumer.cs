/*
 * Replies to a send-version command by publishing a version fact about this service. The fact has
 * a fixed id, name and description. Its assembly version comes from the executing assembly's name,
 * and its product version comes from that assembly file's version resource. Because the fact is
 * published rather than sent as a reply, it reaches every subscriber to IVersionFact.
 */
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using MassTransit;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Consumers
{
    internal class VersionConsumer : IConsumer<ISendVersionCommand>
    {
        private readonly ILogger<VersionConsumer> _logger;

        public VersionConsumer(ILogger<VersionConsumer> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task Consume(ConsumeContext<ISendVersionCommand> context)
        {
            // A missing message publishes nothing.
            if (context?.Message == null) return;
            _logger.LogDebug("Received version request");
            await context.Publish<IVersionFact>(HandleMessage(context.Message));
        }

        private IVersionFact HandleMessage(ISendVersionCommand c)
        {
            // The executing assembly is the one that contains this consumer, so the version
            // reported is this service's own.
            var assemblyInfo = Assembly.GetExecutingAssembly();
            var version = assemblyInfo.GetName().Version.ToString();
            // The product version is read from the assembly file on disk at its Location.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyInfo.Location);
            return new VersionFact
            {
                Id = "AccessManagementSystemEvent",
                Name = "Access Management System Event Service",
                Description = "Provides services related to Event for Access Management System.",
                IsApi = false,
                Version = version,
                ProductVersion = fileVersionInfo.ProductVersion
            };
        }

        /// <summary>
        /// A private implementation, so the published contract can be filled without exposing a
        /// public type.
        /// </summary>
        private class VersionFact : IVersionFact
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public bool IsApi { get; set; }
            public string Version { get; set; }
            public string ProductVersion { get; set; }
        }
    }
}
