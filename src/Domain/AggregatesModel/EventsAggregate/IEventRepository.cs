/*
 * Tells whether an event with a guid is stored, and stores a new event.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Events.Domain.AggregatesModel.EventsAggregate
{
    public interface IEventRepository
    {
        Task<bool> ExistsAsync(Guid eventGuid);
        Task AddAsync(AmsEvent ev);
    }
}
