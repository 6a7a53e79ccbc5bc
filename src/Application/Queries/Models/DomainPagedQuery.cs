using System.Collections.Generic;

namespace Ixdalin.Events.Api.Application.Queries.Models
{
    /// <summary>
    /// A page of a domain query: Limit events after the stored event number Cursor, within the
    /// domain ids, shown to a user granted the division ids.
    /// </summary>
    internal class DomainPagedQuery
    {
        public long? Cursor { get; set; }
        public int Limit { get; set; }
        public IReadOnlyList<string> DivisionIds { get; set; }
        public IReadOnlyList<string> DomainIds { get; set; }
    }
}
