namespace Ixdalin.Events.Api.Models
{
    /// <summary>
    /// A paged events query; Cursor is the encoded position that the previous page returned.
    /// </summary>
    public class EventsQuery
    {
        public string Cursor { get; set; }
        public int Limit { get; set; }
    }
}
