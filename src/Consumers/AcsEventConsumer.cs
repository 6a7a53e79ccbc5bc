/*
 * Receives AcsEvent messages from MassTransit, logs each one and hands it to the first injected
 * processing strategy that accepts the message's runtime type. A message that no strategy accepts
 * completes without further work. The strategy list is captured once at construction and shared by
 * every message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Ace.Contracts;
using Ixdalin.Events.Api.Application.Services.EventStrategies;
using MassTransit;
using Microsoft.Extensions.Logging;
#pragma warning disable 1591

namespace Ixdalin.Events.Api.Consumers
{

    /// <summary>
    ///     The ACS event Consumer.
    /// </summary>
    internal class AcsEventConsumer : IConsumer<AcsEvent>
    {
        /// <summary>
        /// Copied to an array once, so each message searches the same fixed sequence. Its order
        /// decides which strategy wins when two accept the same type.
        /// </summary>
        private readonly IEventProcessingStrategy[] _strategies;
        private readonly ILogger<AcsEventConsumer> _logger;


        public AcsEventConsumer(
            ILogger<AcsEventConsumer> logger,
            System.Collections.Generic.IEnumerable<IEventProcessingStrategy> strategies)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _strategies = strategies?.ToArray() ?? throw new ArgumentNullException(nameof(strategies));
        }

        /// <inheritdoc />
        public Task Consume(ConsumeContext<AcsEvent> context)
        {
            var message = context?.Message;
            if (message == null)
            {
                return Task.CompletedTask;
            }

            // LogNo shows Offset + 1, so Offset 0 is logged as 1. The type id is parsed as a
            // decimal integer and also shown as four hex digits, e.g. "26" as 001A.
            _logger.LogInformation("Processing ACE event: LogNo={0}, EventTypeId: {1}/0x{2}",
                                   message.Offset + 1,
                                   message.EventTypeId,
                                   int.Parse(message.EventTypeId).ToString("X4"));

            return ProcessAsync(context, message);
        }

        private Task ProcessAsync(ConsumeContext<AcsEvent> context, AcsEvent acsEvent)
        {
            // Matches on the runtime type of context.Message rather than on AcsEvent, so a derived
            // message type can select a different strategy.
            var strategy = _strategies.FirstOrDefault(x => x.CanProcess(context.Message.GetType()));

            return strategy != null
                       ? strategy.ProcessAsync(acsEvent)
                       : Task.CompletedTask;
        }
    }
}
