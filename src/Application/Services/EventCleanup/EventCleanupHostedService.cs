/*
 * Drives the periodic event cleanup. ExecuteAsync loops until the host stops: it asks IsDue
 * whether to run, calls the cleanup service with the configured limits and then waits
 * ExpireFrequency seconds. With ExpireTime set, _lastDailyRun holds the date of the last daily
 * run, so that several checks falling inside the matching minute run the cleanup only once.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Events.Api.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Events.Api.Application.Services.EventCleanup
{
    /// <summary>
    /// Runs the event cleanup every ExpireFrequency seconds; when ExpireTime ("HH:mm") is set, once a
    /// day, in the minute the local time reaches it.
    /// </summary>
    internal class EventCleanupHostedService : BackgroundService
    {
        private readonly IEventCleanupService _cleanupService;
        private readonly IOptions<EventsApiOptions> _options;
        private readonly ILogger<EventCleanupHostedService> _logger;
        /// <summary>
        /// Only IsDue reads and writes this, from the single loop.
        /// </summary>
        private DateTime? _lastDailyRun;

        public EventCleanupHostedService(IEventCleanupService cleanupService, IOptions<EventsApiOptions> options,
            ILogger<EventCleanupHostedService> logger)
        {
            _cleanupService = cleanupService;
            _options = options;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The options are read once for the whole loop.
            var options = _options.Value;
            while (!stoppingToken.IsCancellationRequested)
            {
                if (IsDue(DateTime.Now, options.ExpireTime))
                {
                    try
                    {
                        await _cleanupService.CleanupAsync(options.DaysToKeep, options.MaxDbUsagePercent,
                            options.MaxDbEvents, options.DeletionSize, options.DeletionTimeout, stoppingToken);
                    }
                    catch (Exception exception) when (!stoppingToken.IsCancellationRequested)
                    {
                        // This is reached only while the host is not stopping. An exception thrown
                        // during shutdown fails the filter and ends ExecuteAsync. Any other
                        // failure is logged, and the loop goes on.
                        _logger.LogError(exception, "Event cleanup failed");
                    }
                }

                // Throws when the stop is requested, which ends the loop. For the daily run to
                // happen, ExpireFrequency must be at most 60, so that some check falls inside the
                // matching minute.
                await Task.Delay(TimeSpan.FromSeconds(options.ExpireFrequency), stoppingToken);
            }
        }

        private bool IsDue(DateTime now, string expireTime)
        {
            if (string.IsNullOrEmpty(expireTime))
            {
                return true;
            }

            // Example with ExpireTime "02:30": a check at 02:30:10 runs the cleanup and stores
            // today's date, and a check at 02:30:40 sees that date and skips. The match is on the
            // exact text, so "2:30" never matches.
            if (now.ToString("HH:mm", CultureInfo.InvariantCulture) != expireTime || _lastDailyRun == now.Date)
            {
                return false;
            }

            _lastDailyRun = now.Date;
            return true;
        }
    }
}
