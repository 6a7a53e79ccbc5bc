/*
 * Declares two asynchronous lookups of event type ids, one for integration types and one for Ace
 * types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Services.EventTypes
{
    public interface IEventTypesService
    {
        Task<IEnumerable<string>> GetIntegrationEventTypeIdsAsync();
        Task<IEnumerable<string>> GetAceEventTypeIdsAsync();
    }
}
