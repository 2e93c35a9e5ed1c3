// Stand-in for the handler plug-in's contract assembly (Torritix.DTM): the configuration that the
// plug-in builds and the interface of the handler plug-in that it calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.DTM.TransmissionData;

namespace Torritix.DTM.TransmissionData
{
    /// <summary>
    /// The client application and the product that hosts it
    /// </summary>
    public class ClientInformation
    {
        /// <summary>
        /// Information about a client application
        /// </summary>
        public ClientInformation(ClientAppId clientAppId, string productName, string productVersion)
        {
            ClientAppId = clientAppId;
        }

        /// <summary>
        /// Client application id
        /// </summary>
        public ClientAppId ClientAppId { get; }
    }

    /// <summary>
    /// The configuration sent with each transmission request
    /// </summary>
    public class PlatinumConfiguration
    {
        /// <summary>
        /// A configuration for a client and the plug-in
        /// </summary>
        public PlatinumConfiguration(ClientInformation clientInfo, Guid pluginId, string pluginVersion)
        {
            ClientInfo = clientInfo;
        }

        /// <summary>
        /// Client information
        /// </summary>
        public ClientInformation ClientInfo { get; }
    }
}

namespace Torritix.DTM.Platinum.ClientRequestHandler.Interfaces
{
    /// <summary>
    /// The handler plug-in that takes the client's transmission requests
    /// </summary>
    public interface IPlatinumClientRequestHandler : IFrameworkPlugin
    {
        /// <summary>
        /// The name of a client application
        /// </summary>
        Task<string> GetApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct = default);

        /// <summary>
        /// Register a client application
        /// </summary>
        Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct = default);

        /// <summary>
        /// Register the observer of a client application's transmissions
        /// </summary>
        Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct = default);

        /// <summary>
        /// Unregister the observer of a client application's transmissions
        /// </summary>
        Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default);

        /// <summary>
        /// Log an event with no value
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Log an event with a boolean state
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Log an event with a double value
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Log an event with a string value
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, string eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Log an event with key-value paired data
        /// </summary>
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Ping once
        /// </summary>
        Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration configuration, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Send a heartbeat
        /// </summary>
        Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration configuration, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// Upload a text-based log file
        /// </summary>
        Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration configuration, string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, CancellationToken ct = default);

        /// <summary>
        /// The current status of a transmission
        /// </summary>
        Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Subscribe to a transmission's updates
        /// </summary>
        Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Unsubscribe from a transmission's updates
        /// </summary>
        Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);
    }
}
