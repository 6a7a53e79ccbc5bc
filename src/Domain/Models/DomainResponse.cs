namespace Ixdalin.Events.Domain.Models
{
    /// <summary>
    /// The outcome of processing one event.
    /// </summary>
    public class DomainResponse
    {
    }
}
