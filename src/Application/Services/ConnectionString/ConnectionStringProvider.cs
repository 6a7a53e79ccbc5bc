using Ixdalin.Events.Api.Configuration;
using Microsoft.Extensions.Options;

namespace Ixdalin.Events.Api.Application.Services.ConnectionString
{
    internal class ConnectionStringProvider : IConnectionStringProvider
    {
        public ConnectionStringProvider(IOptions<EventsApiOptions> options)
        {
            ConnectionString = options.Value.ConnectionString;
        }

        public string ConnectionString { get; }
    }
}
