namespace Ixdalin.Events.Api.Application.Queries.Models
{
    internal class DomainPagedResponse
    {
        /// <summary>
        /// The stored event number that the next page starts after, or null when there is no
        /// further page.
        /// </summary>
        public long? NextCursor { get; set; }
    }
}
