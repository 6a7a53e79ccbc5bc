/*
 * Declares a synchronous call that returns an event masked for the given granted divisions.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;

namespace Ixdalin.Events.Api.Application.Services.Masker
{
    public interface IEventMasker
    {
        AmsEvent MaskContent(AmsEvent amsEvent, string[] grantedDivisions);
    }
}
