namespace Ixdalin.Events.Domain.Models
{
    /// <summary>
    /// The outcome of processing one event: Processed is false when a pipeline action stopped it.
    /// </summary>
    public class DomainResponse
    {
        public bool Processed { get; set; }
    }
}
