using System;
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
        private readonly EventsApiOptions _options;
        private readonly ILogger<EventCleanupHostedService> _logger;
        private DateTime? _lastDailyRun;

        public EventCleanupHostedService(IEventCleanupService cleanupService, IOptions<EventsApiOptions> options,
            ILogger<EventCleanupHostedService> logger)
        {
            _cleanupService = cleanupService;
            _options = options.Value;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                if (IsDue(DateTime.Now))
                {
                    try
                    {
                        await _cleanupService.CleanupAsync(_options.DaysToKeep, _options.MaxDbUsagePercent,
                            _options.MaxDbEvents, _options.DeletionSize, _options.DeletionTimeout, stoppingToken);
                    }
                    catch (Exception exception) when (!stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError(exception, "Event cleanup failed");
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(_options.ExpireFrequency), stoppingToken);
            }
        }

        private bool IsDue(DateTime now)
        {
            if (string.IsNullOrEmpty(_options.ExpireTime))
            {
                return true;
            }

            if (now.ToString("HH:mm") != _options.ExpireTime || _lastDailyRun == now.Date)
            {
                return false;
            }

            _lastDailyRun = now.Date;
            return true;
        }
    }
}
