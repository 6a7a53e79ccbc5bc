/*
 * Records, checks and removes the ids of handled commands, keyed by guid.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Events.Infrastructure.Idempotency
{
    public interface IRequestManager
    {
        Task<bool> ExistAsync(Guid id);
        Task CreateRequestForCommandAsync<T>(Guid id);
        Task DeleteRequestAsync(Guid id);
    }
}
