/*
 * The static constructor runs once, before the first call to Connect. It registers both handlers
 * with Dapper's global SqlMapper, so they apply wherever Dapper maps these two types in the
 * process, not only on connections made here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Newtonsoft.Json;
using Npgsql;

namespace Ixdalin.Events.Infrastructure.Repositories
{
    /// <summary>
    /// Opens connections to the events store, with Dapper taught to write event properties as JSON
    /// text and times as UTC.
    /// </summary>
    internal static class EventsDatabase
    {
        static EventsDatabase()
        {
            SqlMapper.AddTypeHandler(new PropertiesHandler());
            SqlMapper.AddTypeHandler(new DateTimeOffsetHandler());
        }

        public static NpgsqlConnection Connect(string connectionString) => new NpgsqlConnection(connectionString);

        private class PropertiesHandler : SqlMapper.TypeHandler<IList<AmsEventProperty>>
        {
            public override void SetValue(IDbDataParameter parameter, IList<AmsEventProperty> value) =>
                parameter.Value = JsonConvert.SerializeObject(value);

            public override IList<AmsEventProperty> Parse(object value) =>
                JsonConvert.DeserializeObject<List<AmsEventProperty>>((string)value);
        }

        private class DateTimeOffsetHandler : SqlMapper.TypeHandler<DateTimeOffset>
        {
            public override void SetValue(IDbDataParameter parameter, DateTimeOffset value) =>
                parameter.Value = value.ToUniversalTime();

            public override DateTimeOffset Parse(object value) =>
                value is DateTime time ? new DateTimeOffset(time) : (DateTimeOffset)value;
        }
    }
}
