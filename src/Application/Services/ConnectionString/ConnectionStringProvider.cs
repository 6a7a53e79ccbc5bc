using Ixdalin.Events.Api.Configuration;
using Microsoft.Extensions.Options;

namespace Ixdalin.Events.Api.Application.Services.ConnectionString
{
    internal class ConnectionStringProvider : IConnectionStringProvider
    {
        private readonly IOptions<EventsApiOptions> _options;

        public ConnectionStringProvider(IOptions<EventsApiOptions> options)
        {
            _options = options;
        }

        /// <summary>
        /// Read when used, so that the options are checked at start before they are first read.
        /// </summary>
        public string ConnectionString => _options.Value.ConnectionString;
    }
}
