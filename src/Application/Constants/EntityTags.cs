/*
 * Holds the "Integration" tag as a shared constant string.
 */
namespace Ixdalin.Events.Api.Application.Constants
{
    internal static class EntityTags
    {
        public const string Integration = "Integration";
    }
}
