/*
 * An immutable key and value of an event, both set once in the constructor.
 */
namespace Ixdalin.Events.Domain.AggregatesModel.EventsAggregate
{
    public class AmsEventProperty
    {
        public AmsEventProperty(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public string Value { get; }
    }
}
