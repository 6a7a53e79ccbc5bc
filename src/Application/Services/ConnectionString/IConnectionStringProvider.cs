/*
 * Exposes a single read-only connection string to its consumers.
 */
namespace Ixdalin.Events.Api.Application.Services.ConnectionString
{
    public interface IConnectionStringProvider
    {
        string ConnectionString { get; }
    }
}
