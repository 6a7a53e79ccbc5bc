/*
 * Sends the version command over the fixture's bus and checks that the version fact the service
 * publishes describes the service's assembly: its fixed id, name and description, and its assembly
 * and product versions.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Xunit;

namespace Ixdalin.Events.Api.Tests
{
    [Collection(nameof(ServiceCollection))]
    public class VersionTests
    {
        private readonly ServiceFixture _service;

        public VersionTests(ServiceFixture service) => _service = service;

        [Fact]
        public async Task SendVersionCommand_PublishesVersionFact()
        {
            // The command carries no fields, so an empty anonymous object is enough.
            await _service.Bus.Publish<ISendVersionCommand>(new { });

            await ServiceFixture.UntilAsync(() => !_service.VersionFacts.IsEmpty);
            // The fact taken is the first one queued since the fixture started.
            var fact = _service.VersionFacts.First();
            var assembly = typeof(Program).Assembly;
            Assert.Equal("AccessManagementSystemEvent", fact.Id);
            Assert.Equal("Access Management System Event Service", fact.Name);
            Assert.Equal("Provides services related to Event for Access Management System.", fact.Description);
            Assert.False(fact.IsApi);
            Assert.Equal(assembly.GetName().Version.ToString(), fact.Version);
            // The product version comes from the file version information of the service assembly
            // on disk.
            Assert.Equal(FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion, fact.ProductVersion);
        }
    }
}
