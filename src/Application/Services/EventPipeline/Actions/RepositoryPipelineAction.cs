/*
 * A pipeline step that hands the event to the repository. DoPersist starts true in
 * EventProcessingContext, so the event is stored unless another action clears that flag.
 */
using System.Threading.Tasks;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;

namespace Ixdalin.Events.Api.Application.Services.EventPipeline.Actions
{
    /// <summary>
    /// Stores the event, unless the context says not to persist it.
    /// </summary>
    internal class RepositoryPipelineAction : IPipelineAction
    {
        private readonly IEventRepository _repository;

        public RepositoryPipelineAction(IEventRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// When persisting is off, an already completed task is returned, so the repository is
        /// never touched.
        /// </summary>
        public Task ProcessAsync(EventProcessingContext context, AmsEvent ev) =>
            context.DoPersist ? _repository.AddAsync(ev) : Task.CompletedTask;
    }
}
