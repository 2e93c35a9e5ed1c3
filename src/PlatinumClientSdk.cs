/*
 * Exposes the client SDK as a plugin that forwards each transmission call to a request handler
 * reached through a proxy. OnStartPlugin must run first to create that proxy. InitializeAsync then
 * registers the app, attaches the status observer and builds the configuration that later calls
 * pass along. Each transmission method checks the initialized flag and throws until
 * InitializeAsync has finished. Status updates pushed to the observer come back out as the
 * TransmissionStatusUpdated event.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using DCF.Common;
using DCF.Common.ErrorHandling;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.DTM.Platinum.ClientRequestHandler.Interfaces;
using Torritix.DTM.TransmissionData;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.DTM.Client.Platinum
{
    /// <summary>
    /// Client SDK
    /// </summary>
    [Plugin(PluginInformation.Id,
    "Platinum Transmission Client SDK",                           // Plugin Name
    Description = "Routes Platinum transmission requests from clients",
    Version = PluginInformation.Version)]

    [Publisher(Name = "Torritix Technologies",  // Plugin Publisher Name (optional)
        Website = "https://www.publisher.example",   // Plugin Publisher Website (optional)
        Support = @"PluginSupport")]        // Plugin Publisher Support  (optional)

    // declares plugin dependencies, which should also include dependencies of those plugins
    [PluginRequires(
        Id = PluginInformation.Id,
        Version = PluginInformation.Version,
        AllowDynamicResolving = true)]

    [DependencyKnownTypes(typeof(IPlatinumClientRequestHandler))]

    public class PlatinumClientSdk : IPlatinumClientSdk, IAgentPlugin, IFrameworkPlugin
    {
        /// <summary>
        /// Id and Version are PluginInformation's, which the plugin attributes use; these feed
        /// GetAgentPluginInfo and the configuration.
        /// </summary>
        private const string PluginName = "Platinum Transmission Client SDK";
        private const string PluginDescription = "Routes Platinum transmission requests from clients";
        private const string PluginId = PluginInformation.Id;
        private const string PluginVersion = PluginInformation.Version;

        private readonly IAgent _agent;
        /// <summary>
        /// Lets one initializer in at a time. Together with the second flag check inside the lock,
        /// this makes concurrent InitializeAsync calls run the registration sequence only once.
        /// </summary>
        private readonly SemaphoreSlim _initializationMutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set only after every setup step succeeds, so an InitializeAsync that throws leaves it
        /// false and the next call runs the whole sequence again.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Stays null until OnStartPlugin assigns the proxy. InitializeAsync uses it without a
        /// check, so OnStartPlugin must have run first.
        /// </summary>
        private IPlatinumClientRequestHandler _clientRequestHandler;

        /// <summary>
        /// Built in InitializeAsync from the app id and the agent's product name and version. The
        /// log, ping, heartbeat and upload calls pass it to the handler unchanged, and status
        /// queries read the app id from its ClientInfo.
        /// </summary>
        private PlatinumConfiguration _platinumConfiguration;
        /// <summary>
        /// Read by the subscribe and unsubscribe calls instead of the configuration; it is assigned
        /// during InitializeAsync, before the observer is registered.
        /// </summary>
        private ClientAppId _clientAppId;

        /// <summary>
        /// Created once per instance and handed to the handler at registration. Only an onNext
        /// callback is supplied, so errors or completion from the handler do nothing here.
        /// </summary>
        private readonly IObserver<TransmissionStatus> _observer;

        public PlatinumClientSdk(IAgent agent)
        {
            _agent = agent;
            // The lambda captures this instance, so each status the handler pushes raises
            // TransmissionStatusUpdated on this SDK object.
            _observer = new Observer<TransmissionStatus>(status =>
            {
                OnTransmissionStatusUpdated(new TransmissionUpdatedEventArgs(status));
            });
        }

        public async Task InitializeAsync(ClientAppId appId, CancellationToken ct = default)
        {
            // Cancellation is checked before the fast path, so a cancelled token throws even when
            // the SDK is already initialized.
            ct.ThrowIfCancellationRequested();

            // This fast path skips the semaphore once setup is done. The flag is checked again
            // after the wait because another caller may have finished while this one was blocked.
            if (_initialized)
            {
                return;
            }

            await _initializationMutex.WaitAsync(ct).ConfigureAwait(false);

            try
            {
                if (_initialized)
                {
                    return;
                }

                // The result is discarded, but the call is awaited, so an exception from it ends
                // initialization before registration is attempted.
                await _clientRequestHandler.GetApplicationNameAsync(appId, ct).ConfigureAwait(false);

                try
                {
                    // A false result becomes a DtpException. A ClientAlreadyRegisteredException is
                    // caught, so an app the handler already knows still goes on to observer
                    // registration.
                    var result = await _clientRequestHandler.RegisterAsync(appId, ct).ConfigureAwait(false);

                    if (result == false)
                    {
                        throw new DtpException("Failed to register client application");
                    }
                }
                catch (TechHub.Sdk.Exceptions.Configuration.ClientAlreadyRegisteredException)
                {
                    // This is fine
                }

                _clientAppId = appId;

                // The observer is registered under the same app id that OnStopPlugin later
                // unregisters through the configuration's ClientInfo.
                await _clientRequestHandler.RegisterObserverAsync(appId, _observer, ct).ConfigureAwait(false);
                // Guid.Parse accepts the braced form that the plugin id constant uses.
                _platinumConfiguration = new PlatinumConfiguration(
                    new ClientInformation(appId, _agent.ProductName, _agent.ProductVersion),
                    Guid.Parse(PluginId),
                    PluginVersion);

                // This is the last step, so other threads take the fast path only once the
                // configuration and observer are in place.
                _initialized = true;
            }
            finally
            {
                // Releasing in finally means an exception or an early return never leaves the
                // semaphore held, which would block every later InitializeAsync call.
                _initializationMutex.Release();
            }
        }

        /// <summary>
        /// PluginVersion fills both the plugin version and the API version.
        /// </summary>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = Guid.Parse(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDescription,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true
            };
        }

        public void OnStartPlugin()
        {
            // The proxy is created before the handler plugin is necessarily loaded; it resolves
            // the target at once if the handler is there, else when the plugin manager reports it started.
            _clientRequestHandler = CreateRemotePluginProxy();
        }

        /// <summary>
        /// Unregisters only after a finished initialization, because _platinumConfiguration is null
        /// before then. The returned task is not awaited, so OnStopPlugin returns without waiting
        /// for it.
        /// </summary>
        public void OnStopPlugin()
        {
            if (_initialized)
            {
                _clientRequestHandler.UnregisterObserverAsync(_platinumConfiguration.ClientInfo.ClientAppId)
                    .ConfigureAwait(false);
            }
        }

        public event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        /// <summary>
        /// The app id comes from the stored configuration, so this must follow a successful
        /// InitializeAsync, which the guard enforces.
        /// </summary>
        public async Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId, CancellationToken ct = default)
        {
            ThrowIfNotInitialized();

            return await _clientRequestHandler.QueryCurrentTransmissionStatusAsync(
                _platinumConfiguration.ClientInfo.ClientAppId,
                transmissionId,
                ct).ConfigureAwait(false);
        }

        public async Task<TransmissionId> HeartbeatAsync(
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.HeartbeatAsync(_platinumConfiguration, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Each LogEventAsync overload follows the same pattern: guard, then forward the stored
        /// configuration and its own arguments to the matching handler overload. The overload is
        /// chosen by the static type of the value, so a string argument goes to the string
        /// overload.
        /// </summary>
        public async Task<TransmissionId> LogEventAsync(
            string eventTag,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.LogEventAsync(
                _platinumConfiguration,
                eventTag,
                dataClassificationId,
                ct).ConfigureAwait(false);
        }

        public async Task<TransmissionId> LogEventAsync(
            string eventTag,
            bool eventState,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.LogEventAsync(
                _platinumConfiguration,
                eventTag,
                eventState,
                dataClassificationId,
                ct).ConfigureAwait(false);
        }

        public async Task<TransmissionId> LogEventAsync(
            string eventTag,
            double eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.LogEventAsync(
                _platinumConfiguration,
                eventTag,
                eventValue,
                dataClassificationId,
                ct).ConfigureAwait(false);
        }

        public async Task<TransmissionId> LogEventAsync(
            string eventTag,
            string eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.LogEventAsync(
                _platinumConfiguration,
                eventTag,
                eventValue,
                dataClassificationId,
                ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The sequence is passed on without being enumerated here.
        /// </summary>
        public async Task<TransmissionId> LogEventAsync(
            string eventTag,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.LogEventAsync(
                _platinumConfiguration,
                eventTag,
                eventValue,
                dataClassificationId,
                ct).ConfigureAwait(false);
        }

        public async Task<TransmissionId> OneTimePingAsync(
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.OneTimePingAsync(_platinumConfiguration, dataClassificationId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The path and metadata are passed as given; nothing here checks that the file exists.
        /// </summary>
        public async Task<TransmissionId> UploadTextLogFileAsync(
            string logFilePath,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> customMetadata,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            return await _clientRequestHandler.UploadTextLogFileAsync(
                _platinumConfiguration,
                logFilePath,
                customMetadata,
                dataClassificationId,
                ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the app id stored by InitializeAsync rather than reading it from the configuration.
        /// </summary>
        public async Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            await _clientRequestHandler.SubscribeToTransmissionUpdatesAsync(_clientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        public async Task UnsubscribeFromTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default)
        {
            ThrowIfNotInitialized();
            await _clientRequestHandler.UnsubscribeFromTransmissionUpdatesAsync(_clientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Internal and virtual, so a subclass in this assembly or a friend assembly can supply a
        /// handler other than the proxy.
        /// </summary>
        internal virtual IPlatinumClientRequestHandler CreateRemotePluginProxy()
        {
            return RemotePluginProxy.Create<IPlatinumClientRequestHandler>(_agent);
        }

        /// <summary>
        /// Called first in each transmission method, before any handler call is made.
        /// </summary>
        private void ThrowIfNotInitialized()
        {
            if (!_initialized)
            {
                throw new DtpException("Client application not initialized");
            }
        }

        /// <summary>
        /// The null-conditional Invoke reads the delegate once, so a handler removed at the same
        /// moment cannot cause a null reference. Subscribers run synchronously on the thread that
        /// delivered the status.
        /// </summary>
        private void OnTransmissionStatusUpdated(TransmissionUpdatedEventArgs e)
        {
            TransmissionStatusUpdated?.Invoke(this, e);
        }
    }
}
