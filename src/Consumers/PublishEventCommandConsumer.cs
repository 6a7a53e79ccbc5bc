/*
 * Passes each publish-event command to the first processing strategy that accepts the message's
 * runtime type. The strategies are injected once and copied into an array, so they are enumerated
 * in their injected order on every message. A command without an event specification, or one that
 * no strategy accepts, completes without doing anything.
 */
using Ixdalin.Events.Api.Application.Services.EventStrategies;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using Ixdalin.MessageBroker.Contracts.Payloads;
using MassTransit;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Consumers
{
    internal class PublishEventCommandConsumer : IConsumer<IPublishEventCommand>
    {
        private readonly IEnumerable<IEventProcessingStrategy> _strategies;
        private readonly ILogger<PublishEventCommandConsumer> _logger;

        public PublishEventCommandConsumer(ILogger<PublishEventCommandConsumer> logger,
            IEnumerable<IEventProcessingStrategy> strategies)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // ToArray makes the injected sequence be enumerated only once, here, instead of on
            // every message.
            _strategies = strategies?.ToArray() ?? throw new ArgumentNullException(nameof(strategies));
        }

        public Task Consume(ConsumeContext<IPublishEventCommand> context)
        {
            var eventSpec = context?.Message?.EventSpecification;

            if (eventSpec == null) return Task.CompletedTask;

            // The log uses numbered placeholders, so the values are filled in by position rather
            // than by name.
            _logger.LogInformation("Processing event: DomainId={0}, ExternId={1}, EventTypeId={2}",
                eventSpec.DomainId, eventSpec.ExternId, eventSpec.EventTypeId);
            return HandleCommandAsync(context, eventSpec);
        }

        private Task HandleCommandAsync(ConsumeContext<IPublishEventCommand> context, EventSpecification eventSpec)
        {
            // The runtime type is taken from the message object, not from the generic argument of
            // the context.
            var strategy = _strategies.FirstOrDefault(x => x.CanProcess(context.Message.GetType()));

            // If no strategy matches, a completed task is returned, so the message is treated as
            // handled.
            return strategy?.ProcessAsync(eventSpec) ?? Task.CompletedTask;
        }
    }
}
