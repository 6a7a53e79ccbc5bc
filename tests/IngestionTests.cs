/*
 * Drives the running service through the message bus. ACE events and publish-event commands are
 * published on ServiceFixture.Bus, and the tests watch what the service publishes, what it stores
 * in the events table and which faults it reports. Handling is asynchronous, so a test either
 * polls with UntilAsync for an expected publication or calls DrainAsync to show that something did
 * not happen. Every input gets fresh guids, so tests sharing the fixture never see each other's
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Ace.Contracts;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Xunit;

namespace Ixdalin.Events.Api.Tests
{
    [Collection(nameof(ServiceCollection))]
    public class IngestionTests
    {
        private readonly ServiceFixture _service;

        public IngestionTests(ServiceFixture service) => _service = service;

        /// <summary>
        /// Builds an ACE event with a fresh EventId and device id. Its properties use table.column
        /// keys plus EventPropertiesKeys entries, and the expiration time is an ISO 8601 round-trip
        /// string wrapped in quote characters.
        /// </summary>
        public static AcsEvent NewAcsEvent(string eventTypeId, DateTimeOffset expiration, long offset = 41) => new()
        {
            EventId = Guid.NewGuid(),
            Offset = offset,
            EventTypeId = eventTypeId,
            CreationTime = DateTimeOffset.UtcNow,
            Properties = new Dictionary<string, string>
            {
                ["devices.devid"] = "dev-" + Guid.NewGuid(),
                ["devices.displaytext"] = "Main door",
                ["devices.clientid"] = "D1",
                ["persons.persid"] = "p-7",
                ["persons.firstname"] = "Grace",
                ["persons.lastname"] = "Hopper",
                ["persons.persno"] = "0815",
                ["persons.clientid"] = "D1",
                ["cards.cardid"] = "c-9",
                ["cards.cardno"] = "!4711",
                ["areas.areaid"] = "a-1",
                ["areas.name"] = "Lobby",
                ["EventPropertiesKeys.DisplayText"] = "Access granted to Grace Hopper",
                ["EventPropertiesKeys.ExpirationTime"] = $"\"{expiration:O}\""
            }
        };

        /// <summary>
        /// Builds a publish-event specification with a fresh EventGuid and device id. The tests use
        /// an empty eventTypeId to make validation fail, and ignorePersist to get publishing
        /// without storage.
        /// </summary>
        public static EventSpecification NewSpecification(string eventTypeId = "1001", bool ignorePersist = false) => new()
        {
            EventGuid = Guid.NewGuid(),
            ExternId = "x-1",
            DomainId = "IP",
            EventTypeId = eventTypeId,
            DeviceId = "dev-" + Guid.NewGuid(),
            PersonId = "p-1",
            PersonFirstName = "Ada",
            PersonLastName = "Lovelace",
            PersonDivisionId = "D1",
            Text = "Ada Lovelace at the gate",
            CreationTime = DateTimeOffset.UtcNow,
            Properties = new Dictionary<string, string> { ["gate"] = "north" },
            IgnorePersist = ignorePersist
        };

        /// <summary>
        /// Filters the fixture's published events by guid, so events from other tests are ignored.
        /// </summary>
        private AmsEvent[] PublishedOf(Guid eventGuid) => _service.Published.Where(e => e.EventGuid == eventGuid).ToArray();

        private Task<long> StoredCountAsync(Guid eventGuid) =>
            _service.QueryAsync<long>("SELECT count(*) FROM events WHERE eventguid = @eventGuid", new { eventGuid });

        /// <summary>
        /// Events on the queue are handled one at a time in order: once a later event is published,
        /// the earlier ones are done.
        /// </summary>
        private async Task DrainAsync()
        {
            // A fresh specification serves as the marker, so its guid matches no other message.
            var marker = NewSpecification();
            await _service.Bus.Publish<IPublishEventCommand>(new { EventSpecification = marker });
            await ServiceFixture.UntilAsync(() => PublishedOf(marker.EventGuid).Length == 1);
        }

        [Fact]
        public async Task AcsEvent_IsStoredAndPublishedOnce_AndARepeatIsTurnedAway()
        {
            var expiration = DateTimeOffset.UtcNow.AddDays(1);
            var acsEvent = NewAcsEvent("2", expiration);
            // The first copy must be published before the repeat is sent, so that the repeat is
            // the one that must be turned away.
            await _service.Bus.Publish(acsEvent);
            await ServiceFixture.UntilAsync(() => PublishedOf(acsEvent.EventId).Length == 1);
            await _service.Bus.Publish(acsEvent);
            // Drains so the repeat has been handled before the counts are checked.
            await DrainAsync();

            // Exactly one publication and one stored row must exist, although the event arrived
            // twice.
            var published = Assert.Single(PublishedOf(acsEvent.EventId));
            Assert.Equal(1, await StoredCountAsync(acsEvent.EventId));
            var stored = await _service.QueryAsync<(string, string, string, string, string, string, string, string)>(
                @"SELECT externid, domainid, devicename, personfirstname, personlastname, credentialno, areaname, text
                  FROM events WHERE eventguid = @EventId", acsEvent);
            // For the default offset 41 the test expects externid "42", domain ACE, and the card
            // number without the leading '!' of cards.cardno.
            Assert.Equal(("42", "ACE", "Main door", "Grace", "Hopper", "4711", "Lobby", "Access granted to Grace Hopper"), stored);
            // The published payload uses the contract's names: EventType for the type id, and
            // PersonId, CardNumberId and RoomId for the person, card and area ids.
            Assert.Equal(("ACE", "2", acsEvent.Properties["devices.devid"], "Main door"),
                (published.DomainId, published.EventType, published.DeviceId, published.DeviceName));
            Assert.Equal(("p-7", "Grace", "Hopper", "0815"), (published.PersonId, published.FirstName, published.LastName, published.PersonNumber));
            Assert.Equal(("c-9", "4711", "a-1", "Lobby"), (published.CardNumberId, published.CardNumber, published.RoomId, published.RoomName));
            Assert.Equal("Access granted to Grace Hopper", published.DisplayText);
            // The quoted expiration is published under expiration-time and parses back to the same
            // instant. No EventPropertiesKeys entry is passed on.
            Assert.Equal(expiration, DateTimeOffset.Parse(published.Properties["expiration-time"]));
            Assert.DoesNotContain(published.Properties.Keys, key => key.StartsWith("EventPropertiesKeys"));
        }

        [Fact]
        public async Task ExpiredAndUnknownTypeAcsEvents_AreDropped()
        {
            // One event expired a minute ago, and 999 is the unknown type of the test's name.
            // Neither may be published or stored.
            var expired = NewAcsEvent("2", DateTimeOffset.UtcNow.AddMinutes(-1));
            var unknownType = NewAcsEvent("999", DateTimeOffset.UtcNow.AddDays(1));
            await _service.Bus.Publish(expired);
            await _service.Bus.Publish(unknownType);
            // Both were sent before the marker, so after the drain their absence is final.
            await DrainAsync();

            Assert.Empty(PublishedOf(expired.EventId));
            Assert.Empty(PublishedOf(unknownType.EventId));
            Assert.Equal(0, await StoredCountAsync(expired.EventId) + await StoredCountAsync(unknownType.EventId));
        }

        [Fact]
        public async Task PublishCommand_IsStoredAndPublishedWithNamesInPlace()
        {
            var spec = NewSpecification();
            // Publishing an anonymous object as IPublishEventCommand lets MassTransit build the
            // message from the matching property name.
            await _service.Bus.Publish<IPublishEventCommand>(new { EventSpecification = spec });
            await ServiceFixture.UntilAsync(() => PublishedOf(spec.EventGuid).Length == 1);

            var published = Assert.Single(PublishedOf(spec.EventGuid));
            Assert.Equal(("Ada", "Lovelace"), (published.FirstName, published.LastName));
            Assert.Equal("north", published.Properties["gate"]);
            // The names must be kept in the stored row as well as in the published payload.
            Assert.Equal(("Ada", "Lovelace"), await _service.QueryAsync<(string, string)>(
                "SELECT personfirstname, personlastname FROM events WHERE eventguid = @EventGuid", spec));
        }

        [Fact]
        public async Task PublishCommand_WithIgnorePersist_IsPublishedOnceAndNotStored()
        {
            var spec = NewSpecification(ignorePersist: true);
            await _service.Bus.Publish<IPublishEventCommand>(new { EventSpecification = spec });
            await DrainAsync();

            // The event must be published exactly once and leave no row in the events table.
            Assert.Single(PublishedOf(spec.EventGuid));
            Assert.Equal(0, await StoredCountAsync(spec.EventGuid));
        }

        [Fact]
        public async Task PublishCommand_WithoutEventType_FailsValidationAndStoresNothing_AndIsTakenWhenSentAgainWithIt()
        {
            var spec = NewSpecification(eventTypeId: "");
            await _service.Bus.Publish<IPublishEventCommand>(new { EventSpecification = spec });
            await DrainAsync();

            Assert.Empty(PublishedOf(spec.EventGuid));
            Assert.Equal(0, await StoredCountAsync(spec.EventGuid));
            // Waits until the fault for this guid is reported before the corrected command is
            // sent.
            await ServiceFixture.UntilAsync(() => _service.Faults.Any(f => f.Message.EventSpecification.EventGuid == spec.EventGuid));

            // The same EventGuid is sent again with a type. The earlier failure must not block it,
            // and it must end up stored once.
            spec.EventTypeId = "1001";
            await _service.Bus.Publish<IPublishEventCommand>(new { EventSpecification = spec });
            await ServiceFixture.UntilAsync(() => PublishedOf(spec.EventGuid).Length == 1);
            Assert.Equal(1, await StoredCountAsync(spec.EventGuid));
        }
    }
}
