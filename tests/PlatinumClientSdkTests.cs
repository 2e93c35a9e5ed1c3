/*
 * Exercises PlatinumClientSdk through a real Agent whose plugin manager hosts a
 * PlatinumClientRequestHandler, checking what each SDK call leaves in the handler's Records and
 * what status and update events come back. The constructor adds the handler and two SDK instances
 * to one agent, starts them together and collects every status _sdk raises in _updates. Tests call
 * InitializeAsync with the registered AppId before other SDK calls, and use the handler's
 * SendQueued to move transmissions from Queued to Sent. xUnit builds a new instance for each test,
 * so handler records and updates start empty while the static ids are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DCF.Common.ErrorHandling;
using Torritix.Client.Framework;
using Torritix.DTM.Platinum.ClientRequestHandler;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

namespace Torritix.DTM.Client.Platinum.Tests
{
    /// <summary>
    /// The SDK joined as the example host joins it: agent, plugin manager, handler stand-in and
    /// the real RemotePluginProxy.
    /// </summary>
    public class PlatinumClientSdkTests
    {
        /// <summary>
        /// Static, so every test uses the same id; it is the only key in the handler's app
        /// dictionary, so it is the only id InitializeAsync accepts.
        /// </summary>
        private static readonly ClientAppId AppId = new ClientAppId(Guid.NewGuid());
        private static readonly DataClassificationId Classification = new DataClassificationId(Guid.NewGuid());

        /// <summary>
        /// The handler knows exactly one app, AppId, under the name "Test App"; initializing with
        /// any other ClientAppId fails.
        /// </summary>
        private readonly PlatinumClientRequestHandler _handler =
            new PlatinumClientRequestHandler(new Dictionary<ClientAppId, string> { [AppId] = "Test App" });
        private readonly PlatinumClientSdk _sdk;
        /// <summary>
        /// A second SDK on the same agent, used to show that two instances can initialize for the
        /// same app.
        /// </summary>
        private readonly PlatinumClientSdk _secondSdk;
        /// <summary>
        /// Filled only by _sdk's TransmissionStatusUpdated handler; updates raised by _secondSdk
        /// are not captured here.
        /// </summary>
        private readonly List<TransmissionStatus> _updates = new List<TransmissionStatus>();

        public PlatinumClientSdkTests()
        {
            var agent = new Agent("Test Host", "1.0.0");
            _sdk = new PlatinumClientSdk(agent);
            _secondSdk = new PlatinumClientSdk(agent);
            agent.PluginManager.Add(_handler);
            agent.PluginManager.Add(_sdk);
            agent.PluginManager.Add(_secondSdk);
            agent.PluginManager.StartPlugins();
            // Subscribed after StartPlugins, so only updates raised by calls made during a test
            // land in _updates.
            _sdk.TransmissionStatusUpdated += (sender, e) => _updates.Add(e.Status);
        }

        [Fact]
        public async Task LogEventAsync_EachOverloadReachesHandlerWithTagAndValueUnderItsOwnId()
        {
            await _sdk.InitializeAsync(AppId);
            var pairs = new[] { KeyValuePair.Create("key", "value") };

            // Each call is awaited before the next, so the handler records them in call order,
            // which the ordered comparison of ids and tags below relies on.
            var ids = new[]
            {
                await _sdk.LogEventAsync("none", Classification),
                await _sdk.LogEventAsync("bool", true, Classification),
                await _sdk.LogEventAsync("double", 2.5, Classification),
                await _sdk.LogEventAsync("string", "text", Classification),
                await _sdk.LogEventAsync("pairs", pairs, Classification),
            };

            var records = _handler.Records;
            // Five distinct ids show that each overload gets its own transmission id rather than
            // sharing one.
            Assert.Equal(5, ids.Distinct().Count());
            Assert.Equal(ids, records.Select(r => r.Status.TransmissionId));
            Assert.Equal(new[] { "none", "bool", "double", "string", "pairs" }, records.Select(r => r.EventTag));
            // The tag-only overload reaches the handler with a null value.
            Assert.Null(records[0].EventValue);
            Assert.Equal(true, records[1].EventValue);
            Assert.Equal(2.5, records[2].EventValue);
            Assert.Equal("text", records[3].EventValue);
            // The cast makes Assert.Equal compare the pairs element by element instead of
            // comparing the stored object as a whole.
            Assert.Equal(pairs, (IEnumerable<KeyValuePair<string, string>>)records[4].EventValue);
            Assert.All(records, r => Assert.Equal(AppId, r.ClientAppId));
            Assert.All(records, r => Assert.Equal(Classification, r.DataClassificationId));
        }

        [Fact]
        public async Task OneTimePingAndHeartbeat_AnswerIdsWhoseStatusIsQueued()
        {
            await _sdk.InitializeAsync(AppId);

            var ping = await _sdk.OneTimePingAsync(Classification);
            var heartbeat = await _sdk.HeartbeatAsync(Classification);

            Assert.Equal(new[] { "OneTimePing", "Heartbeat" }, _handler.Records.Select(r => r.Request));
            Assert.All(_handler.Records, r => Assert.Equal(Classification, r.DataClassificationId));
            // Nothing has been sent yet, so both ids still report Queued.
            Assert.Equal(new TransmissionStatus(ping, TransmissionPhase.Queued), await _sdk.GetTransmissionStatusAsync(ping));
            Assert.Equal(new TransmissionStatus(heartbeat, TransmissionPhase.Queued), await _sdk.GetTransmissionStatusAsync(heartbeat));
        }

        [Fact]
        public async Task UploadTextLogFileAsync_FileTextAndMetadataReachHandler()
        {
            await _sdk.InitializeAsync(AppId);
            // A real temp file, deleted in the finally block whether or not the assertions pass.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "line one\nline two\n");
            var metadata = new[] { KeyValuePair.Create("source", "tests") };

            try
            {
                var id = await _sdk.UploadTextLogFileAsync(path, metadata, Classification);

                var record = Assert.Single(_handler.Records);
                Assert.Equal(id, record.Status.TransmissionId);
                // The file's text arrives unchanged, newlines included, as the event value.
                Assert.Equal("line one\nline two\n", record.EventValue);
                Assert.Equal(metadata, record.Metadata);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task StatusGoesFromQueuedToSent_AndOnlyASubscribedIdRaisesAnUpdate()
        {
            await _sdk.InitializeAsync(AppId);
            var subscribed = await _sdk.LogEventAsync("subscribed", Classification);
            // This id still moves to Sent below, but because it is never subscribed it raises no
            // update.
            var neverSubscribed = await _sdk.LogEventAsync("never subscribed", Classification);
            await _sdk.SubscribeToTransmissionUpdatesAsync(subscribed);

            // Moves every queued transmission to Sent; of the two, only the subscribed id raises
            // TransmissionStatusUpdated.
            _handler.SendQueued();

            Assert.Equal(new[] { new TransmissionStatus(subscribed, TransmissionPhase.Sent) }, _updates);
            Assert.Equal(TransmissionPhase.Sent, (await _sdk.GetTransmissionStatusAsync(subscribed)).Phase);
            Assert.Equal(TransmissionPhase.Sent, (await _sdk.GetTransmissionStatusAsync(neverSubscribed)).Phase);
        }

        [Fact]
        public async Task NoUpdateIsRaised_AfterUnsubscribing_NorAfterThePluginStops()
        {
            await _sdk.InitializeAsync(AppId);
            var unsubscribed = await _sdk.LogEventAsync("unsubscribed", Classification);
            var kept = await _sdk.LogEventAsync("kept", Classification);
            await _sdk.SubscribeToTransmissionUpdatesAsync(unsubscribed);
            await _sdk.SubscribeToTransmissionUpdatesAsync(kept);
            await _sdk.UnsubscribeFromTransmissionUpdatesAsync(unsubscribed);

            _handler.SendQueued();
            // Only the id still subscribed raised an update; unsubscribing removed the other.
            Assert.Equal(new[] { kept }, _updates.Select(s => s.TransmissionId));

            var afterStop = await _sdk.LogEventAsync("after stop", Classification);
            await _sdk.SubscribeToTransmissionUpdatesAsync(afterStop);
            // Stopping the SDK plugin ends delivery, so the new subscription raises nothing and
            // _updates keeps its one entry.
            _sdk.OnStopPlugin();
            _handler.SendQueued();
            Assert.Single(_updates);
        }

        [Fact]
        public async Task CallsThrowDtpException_BeforeInitializing_AndAfterInitializingAnUnknownAppFails()
        {
            await Assert.ThrowsAsync<DtpException>(() => _sdk.OneTimePingAsync(Classification));

            // A failed initialization leaves the SDK uninitialized, so the next call throws as it
            // did before.
            await Assert.ThrowsAsync<DtpException>(() => _sdk.InitializeAsync(new ClientAppId(Guid.NewGuid())));

            await Assert.ThrowsAsync<DtpException>(() => _sdk.OneTimePingAsync(Classification));
        }

        [Fact]
        public async Task InitializeAsync_SecondInstanceForAnAlreadyRegisteredApp_Initializes()
        {
            await _sdk.InitializeAsync(AppId);

            // A second instance for an app already initialized by another instance succeeds
            // instead of throwing.
            await _secondSdk.InitializeAsync(AppId);

            var id = await _secondSdk.HeartbeatAsync(Classification);
            // Picked by id because the handler records calls from both instances.
            Assert.Equal(AppId, _handler.Records.Single(r => r.Status.TransmissionId == id).ClientAppId);
        }

        [Fact]
        public async Task Proxy_ThrowsServiceNotAvailableWhileHandlerIsStopped_AndSucceedsOnceStartedAgain()
        {
            await _sdk.InitializeAsync(AppId);
            var id = await _sdk.HeartbeatAsync(Classification);
            // Stopping the handler leaves the proxy with no service to reach.
            _handler.OnStopPlugin();

            // The 300 ms token bounds the call; while the handler is stopped it ends in an
            // InvalidOperationException with this message.
            using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(300)))
            {
                var error = await Assert.ThrowsAsync<InvalidOperationException>(() => _sdk.GetTransmissionStatusAsync(id, cts.Token));
                Assert.Equal("Service not available.", error.Message);
            }

            // After a restart the same id still reports Queued, so the handler keeps its state
            // across a stop and start.
            _handler.OnStartPlugin();
            Assert.Equal(TransmissionPhase.Queued, (await _sdk.GetTransmissionStatusAsync(id)).Phase);
        }

        [Fact]
        public async Task Proxy_FindsAHandlerThatStartedBeforeThePluginDid()
        {
            // A separate agent holding the same handler, which is started before the SDK exists.
            var agent = new Agent("Later Host", "1.0.0");
            agent.PluginManager.Add(_handler);
            agent.PluginManager.StartPlugins();
            // The SDK is never added to this agent's plugin manager, so OnStartPlugin is called by
            // hand.
            var sdk = new PlatinumClientSdk(agent);
            sdk.OnStartPlugin();

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1)))
            {
                // The one-second token bounds how long initialization may take to find the already
                // started handler.
                await sdk.InitializeAsync(AppId, cts.Token);
            }

            var id = await sdk.HeartbeatAsync(Classification);
            // The heartbeat went through this second agent to the shared handler, whose records
            // hold only that call.
            Assert.Equal(id, Assert.Single(_handler.Records).Status.TransmissionId);
        }
    }
}
