/*
 * Declares a strategy that says, by event type, whether it can process an event, then processes
 * one asynchronously.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using System;
using System.Threading.Tasks;

namespace Ixdalin.Events.Api.Application.Services.EventStrategies
{
    public interface IEventProcessingStrategy
    {
        bool CanProcess(Type eventType);

        Task ProcessAsync<T>(T acsEvent);
    }
}
