/*
 * Declares one asynchronous pipeline step that acts on an event together with its processing
 * context.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline
{
    public interface IPipelineAction
    {
        Task ProcessAsync(EventProcessingContext context, AmsEvent ev);
    }
}
