/*
 * Reads the first property keyed "expiration-time" and stops the event once that time has passed.
 * Events without that property, or with an unparseable value, go on unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline.Actions
{
    /// <summary>
    /// Stops an event whose "expiration-time" property (ISO 8601) is past.
    /// </summary>
    internal class FilterExpiredPipelineAction : IPipelineAction
    {
        public Task ProcessAsync(EventProcessingContext context, AmsEvent ev)
        {
            var expirationTime = ev.Properties.FirstOrDefault(p => p.Key == "expiration-time")?.Value;
            // The comparison is between instants, so the offset given in the value counts.
            if (DateTimeOffset.TryParse(expirationTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var expiry)
                && expiry < DateTimeOffset.UtcNow)
            {
                context.Stopped = true;
            }

            return Task.CompletedTask;
        }
    }
}
