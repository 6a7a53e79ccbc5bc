/*
 * Declares one cancellable cleanup call bounded by days to keep, database percent, event count,
 * deletion size and command timeout.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Services.EventCleanup
{
    public interface IEventCleanupService
    {
        Task CleanupAsync(int daysToKeep, int maxDbPercent, int maxDbEvents, int deletionSize, int commandTimeout, CancellationToken cancellationToken);
    }
}
