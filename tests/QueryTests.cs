/*
 * Integration tests that publish events onto the bus, wait until the running service has published
 * each one back, and then query it through request clients. They check paging, newest-first order,
 * name matching, masking by division and filtering by device, tag and event number. The tests
 * share one database through the collection fixture, so each test builds fresh specifications or
 * events and filters on their own device, user or number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Ace.Contracts;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Events;
using MassTransit;
using Xunit;

namespace Ixdalin.Events.Api.Tests
{
    [Collection(nameof(ServiceCollection))]
    public class QueryTests
    {
        private const string Masked = "XXXXXXXXXXXXXXXX";
        /// <summary>
        /// Grants only division D1, so the D2 and D9 divisions set up in the tests are ungranted
        /// for this user.
        /// </summary>
        private static readonly UserContext User = new() { GrantedDivisions = new Dictionary<string, string> { ["D1"] = "One" } };
        private readonly ServiceFixture _service;

        public QueryTests(ServiceFixture service) => _service = service;

        /// <summary>
        /// Publishes one publish-event command per specification, then waits until the service has
        /// published an event with each specification's guid. This lets a test send a query only
        /// after every stored event is visible.
        /// </summary>
        private async Task StoreAsync(params EventSpecification[] specs)
        {
            foreach (var spec in specs)
            {
                await _service.Bus.Publish<IPublishEventCommand>(new { EventSpecification = spec });
            }

            await ServiceFixture.UntilAsync(() => specs.All(s => _service.Published.Any(e => e.EventGuid == s.EventGuid)));
        }

        /// <summary>
        /// Publishes raw ACE events and waits on their EventId instead. The events the service
        /// publishes carry that id as EventGuid.
        /// </summary>
        private async Task StoreAsync(params AcsEvent[] acsEvents)
        {
            foreach (var acsEvent in acsEvents)
            {
                await _service.Bus.Publish(acsEvent);
            }

            await ServiceFixture.UntilAsync(() => acsEvents.All(a => _service.Published.Any(e => e.EventGuid == a.EventId)));
        }

        /// <summary>
        /// Creates a request client for the contract T and returns only the EventsRequestResponse
        /// message.
        /// </summary>
        private async Task<EventsRequestResponse> RequestAsync<T>(object request) where T : class =>
            (await _service.Bus.CreateRequestClient<T>().GetResponse<EventsRequestResponse>(request)).Message;

        [Fact]
        public async Task EventsRequest_ReturnsDeviceEventsNewestFirst_AcrossPages()
        {
            // The three specifications share the first one's device and are stored one at a time.
            // Each one is published before the next is sent, which gives the newest-first order
            // asserted below.
            var specs = Enumerable.Range(0, 3).Select(_ => IngestionTests.NewSpecification()).ToArray();
            foreach (var spec in specs)
            {
                spec.DeviceId = specs[0].DeviceId;
                await StoreAsync(spec);
            }

            var first = await RequestAsync<IEventsRequest>(new
            {
                PagingRequest = new PagingRequest { Limit = 2 }, UserContext = User, DeviceIds = new[] { specs[0].DeviceId }
            });
            var second = await RequestAsync<IEventsRequest>(new
            {
                PagingRequest = new PagingRequest { Limit = 2, Cursor = first.PagingResponse.Cursor },
                UserContext = User, DeviceIds = new[] { specs[0].DeviceId }
            });

            // With Limit 2 over three events, the first page holds specs[2] and specs[1] and
            // returns a cursor. The second page, asked for with that cursor, holds only specs[0].
            Assert.Equal(new[] { specs[2].EventGuid, specs[1].EventGuid }, first.Events.Select(e => e.EventGuid));
            Assert.Equal(specs[0].EventGuid, Assert.Single(second.Events).EventGuid);
            // A null cursor on the last page means there is nothing more to fetch.
            Assert.Null(second.PagingResponse.Cursor);
            var ev = second.Events[0];
            Assert.Equal(("IP", "1001", "Ada", "Lovelace"), (ev.DomainId, ev.EventType, ev.FirstName, ev.LastName));
            Assert.Equal(("Ada Lovelace at the gate", "north"), (ev.DisplayText, ev.Properties["gate"]));
            Assert.NotNull(ev.Transient);
        }

        [Fact]
        public async Task DialogManagerRequest_MatchesPartOfName_MasksPersonAndAreaWithoutIdAndLeavesOutDeviceOfOtherDivision()
        {
            var user = "User-" + Guid.NewGuid();
            var specs = Enumerable.Range(0, 3).Select(_ => IngestionTests.NewSpecification()).ToArray();
            // The person and area of specs[1] lie in D2, which is ungranted, so its names and room
            // come back masked. The device of specs[2] lies in D2, so that event is left out
            // entirely.
            specs[1].PersonDivisionId = "D2";
            specs[1].AreaDivisionId = "D2";
            specs[2].DeviceDivisionId = "D2";
            Array.ForEach(specs, spec => spec.UserName = user);
            await StoreAsync(specs);

            // The name filters match part of a name, case-insensitively, after trimming. For
            // "User-<guid>", Substring(3) gives "r-<guid>", which is upper-cased and padded with
            // spaces. "dA" matches the first name "Ada".
            var response = await RequestAsync<IDialogManagerEventsRequest>(new
            {
                PagingRequest = new PagingRequest { Limit = 10 }, UserContext = User,
                UserName = " " + user.Substring(3).ToUpperInvariant() + " ", Firstname = "dA"
            });

            Assert.Equal(new[] { specs[1].EventGuid, specs[0].EventGuid }, response.Events.Select(e => e.EventGuid));
            Assert.Equal((Masked, Masked, Masked), (response.Events[0].FirstName, response.Events[0].LastName, response.Events[0].RoomId));
            // The masked name also replaces the name inside DisplayText.
            Assert.Equal($"{Masked} {Masked} at the gate", response.Events[0].DisplayText);
            Assert.Equal(("Ada", "Lovelace"), (response.Events[1].FirstName, response.Events[1].LastName));
            Assert.Null(response.PagingResponse.Cursor);
        }

        /// <summary>
        /// An ungranted division and an unparsable cursor both yield an empty page with a null
        /// cursor rather than an error.
        /// </summary>
        [Theory]
        [InlineData("D9", null)]
        [InlineData(null, "not a cursor")]
        public async Task DialogManagerRequest_ForUngrantedDivisionOrMalformedCursor_ReturnsEmptyPage(string division, string cursor)
        {
            await StoreAsync(IngestionTests.NewSpecification());

            var response = await RequestAsync<IDialogManagerEventsRequest>(new
            {
                PagingRequest = new PagingRequest { Limit = 10, Cursor = cursor }, UserContext = User, DivisionId = division
            });

            Assert.Empty(response.Events);
            Assert.Null(response.PagingResponse.Cursor);
        }

        [Fact]
        public async Task IntegrationRequest_ReturnsOnlyIntegrationTaggedAceEvents()
        {
            // Three ACE events of types "1" to "3", timestamped a day ahead, all on the first
            // event's device. Only types "2" and "3" are expected back, newest first. The type "1"
            // event is absent from the response.
            var acsEvents = new[] { "1", "2", "3" }.Select(type => IngestionTests.NewAcsEvent(type, DateTimeOffset.UtcNow.AddDays(1))).ToArray();
            Array.ForEach(acsEvents, a => a.Properties["devices.devid"] = acsEvents[0].Properties["devices.devid"]);
            await StoreAsync(acsEvents);

            var response = await RequestAsync<IEventsIntegrationRequest>(new
            {
                PagingRequest = new PagingRequest { Limit = 10 }, UserContext = User,
                DeviceId = new[] { acsEvents[0].Properties["devices.devid"] }, CredentialHolderId = "p-7",
                CreatedFrom = DateTimeOffset.UtcNow.AddMinutes(-5)
            });

            Assert.Equal(new[] { acsEvents[2].EventId, acsEvents[1].EventId }, response.Events.Select(e => e.EventGuid));
        }

        [Fact]
        public async Task AceEventNoRequest_FindsAceEventByExternId()
        {
            // A random offset keeps this event from matching any number stored by other tests in
            // the shared database.
            var acsEvent = IngestionTests.NewAcsEvent("1", DateTimeOffset.UtcNow.AddDays(1), Random.Shared.NextInt64(1, long.MaxValue / 2));
            await StoreAsync(acsEvent);

            // The number queried is the offset plus one. For example, an offset of 41 is looked up
            // as number 42.
            var response = await RequestAsync<IEventsByAceEventNoRequest>(new
            {
                PagingRequest = new PagingRequest { Limit = 10 }, UserContext = User, AceEventNos = new[] { acsEvent.Offset + 1 }
            });

            var ev = Assert.Single(response.Events);
            Assert.Equal((acsEvent.EventId, "Grace", "c-9"), (ev.EventGuid, ev.FirstName, ev.CardNumberId));
        }
    }
}
