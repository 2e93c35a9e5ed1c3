// Stand-in for the handler plug-in and the transmission service behind it, kept in memory: it
// registers client applications, keeps a record of each request with its status, and delivers
// the queued transmissions when SendQueued is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.DTM.Platinum.ClientRequestHandler.Interfaces;
using Torritix.DTM.TransmissionData;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions.Configuration;

namespace Torritix.DTM.Platinum.ClientRequestHandler
{
    /// <summary>
    /// What the handler was asked for one transmission
    /// </summary>
    public class TransmissionRecord
    {
        /// <summary>
        /// The client application that asked
        /// </summary>
        public ClientAppId ClientAppId { get; init; }

        /// <summary>
        /// The request: LogEvent, OneTimePing, Heartbeat or UploadTextLogFile
        /// </summary>
        public string Request { get; init; }

        /// <summary>
        /// The event tag, for an event
        /// </summary>
        public string EventTag { get; init; }

        /// <summary>
        /// The event value as given, or the text of an uploaded file
        /// </summary>
        public object EventValue { get; init; }

        /// <summary>
        /// The custom metadata of an uploaded file
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, string>> Metadata { get; init; }

        /// <summary>
        /// The data classification
        /// </summary>
        public DataClassificationId DataClassificationId { get; init; }

        /// <summary>
        /// The transmission's current status
        /// </summary>
        public TransmissionStatus Status { get; internal set; }
    }

    /// <summary>
    /// The handler plug-in with the transmission service behind it, in memory
    /// </summary>
    public class PlatinumClientRequestHandler : IPlatinumClientRequestHandler, IFrameworkPluginConditionNotification
    {
        private readonly object _lock = new object();
        private readonly IReadOnlyDictionary<ClientAppId, string> _applications;
        private readonly HashSet<ClientAppId> _registered = new HashSet<ClientAppId>();
        private readonly Dictionary<ClientAppId, IObserver<TransmissionStatus>> _observers = new Dictionary<ClientAppId, IObserver<TransmissionStatus>>();
        private readonly HashSet<(ClientAppId, TransmissionId)> _subscriptions = new HashSet<(ClientAppId, TransmissionId)>();
        private readonly List<TransmissionRecord> _records = new List<TransmissionRecord>();
        private bool _running;

        /// <summary>
        /// A handler that knows the given client applications by id and name
        /// </summary>
        public PlatinumClientRequestHandler(IReadOnlyDictionary<ClientAppId, string> applications)
        {
            _applications = applications;
        }

        /// <summary>
        /// The records of every request, in the order asked
        /// </summary>
        public IReadOnlyList<TransmissionRecord> Records
        {
            get { lock (_lock) { return _records.ToList(); } }
        }

        /// <summary>
        /// Raised when the handler's condition changes
        /// </summary>
        public event EventHandler PluginConditionChangeHandler;

        /// <summary>
        /// Running while started
        /// </summary>
        public Task<PluginCondition> CurrentConditionAsync()
        {
            return Task.FromResult(_running ? new PluginRunningCondition() : new PluginCondition());
        }

        /// <summary>
        /// Start the handler
        /// </summary>
        public void OnStartPlugin()
        {
            _running = true;
            PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stop the handler
        /// </summary>
        public void OnStopPlugin()
        {
            _running = false;
            PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The name of a known client application, null for an unknown one
        /// </summary>
        public Task<string> GetApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct = default)
        {
            return Task.FromResult(_applications.TryGetValue(clientAppId, out var name) ? name : null);
        }

        /// <summary>
        /// Register a known client application once
        /// </summary>
        public Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct = default)
        {
            if (!_applications.ContainsKey(clientAppId))
            {
                return Task.FromResult(false);
            }

            lock (_lock)
            {
                if (!_registered.Add(clientAppId))
                {
                    throw new ClientAlreadyRegisteredException();
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Register the observer of a client application's transmissions
        /// </summary>
        public Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct = default)
        {
            lock (_lock) { _observers[clientAppId] = observer; }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unregister the observer of a client application's transmissions
        /// </summary>
        public Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default)
        {
            lock (_lock) { _observers.Remove(clientAppId); }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Log an event with no value
        /// </summary>
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "LogEvent", eventTag, null, null, dataClassificationId);
        }

        /// <summary>
        /// Log an event with a boolean state
        /// </summary>
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "LogEvent", eventTag, eventState, null, dataClassificationId);
        }

        /// <summary>
        /// Log an event with a double value
        /// </summary>
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "LogEvent", eventTag, eventValue, null, dataClassificationId);
        }

        /// <summary>
        /// Log an event with a string value
        /// </summary>
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, string eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "LogEvent", eventTag, eventValue, null, dataClassificationId);
        }

        /// <summary>
        /// Log an event with key-value paired data
        /// </summary>
        public Task<TransmissionId> LogEventAsync(PlatinumConfiguration configuration, string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "LogEvent", eventTag, eventValue.ToList(), null, dataClassificationId);
        }

        /// <summary>
        /// Ping once
        /// </summary>
        public Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration configuration, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "OneTimePing", null, null, null, dataClassificationId);
        }

        /// <summary>
        /// Send a heartbeat
        /// </summary>
        public Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration configuration, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "Heartbeat", null, null, null, dataClassificationId);
        }

        /// <summary>
        /// Upload a text-based log file, read now
        /// </summary>
        public Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration configuration, string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, CancellationToken ct = default)
        {
            return Queue(configuration, "UploadTextLogFile", null, File.ReadAllText(logFilePath), customMetadata.ToList(), dataClassificationId);
        }

        /// <summary>
        /// The current status of a transmission issued to the client application
        /// </summary>
        public Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            lock (_lock)
            {
                var record = _records.FirstOrDefault(r => r.ClientAppId == clientAppId && r.Status.TransmissionId == transmissionId)
                    ?? throw new KeyNotFoundException($"No transmission {transmissionId.Value} for this client application");
                return Task.FromResult(record.Status);
            }
        }

        /// <summary>
        /// Subscribe the client application to a transmission's updates
        /// </summary>
        public Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            lock (_lock) { _subscriptions.Add((clientAppId, transmissionId)); }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unsubscribe the client application from a transmission's updates
        /// </summary>
        public Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            lock (_lock) { _subscriptions.Remove((clientAppId, transmissionId)); }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deliver every queued transmission and notify the observers of those subscribed to
        /// </summary>
        public void SendQueued()
        {
            var notifications = new List<(IObserver<TransmissionStatus>, TransmissionStatus)>();
            lock (_lock)
            {
                foreach (var record in _records.Where(r => r.Status.Phase == TransmissionPhase.Queued))
                {
                    record.Status = record.Status with { Phase = TransmissionPhase.Sent };
                    if (_subscriptions.Contains((record.ClientAppId, record.Status.TransmissionId))
                        && _observers.TryGetValue(record.ClientAppId, out var observer))
                    {
                        notifications.Add((observer, record.Status));
                    }
                }
            }

            foreach (var (observer, status) in notifications)
            {
                observer.OnNext(status);
            }
        }

        private Task<TransmissionId> Queue(
            PlatinumConfiguration configuration,
            string request,
            string eventTag,
            object eventValue,
            IReadOnlyList<KeyValuePair<string, string>> metadata,
            DataClassificationId dataClassificationId)
        {
            var id = new TransmissionId(Guid.NewGuid());
            lock (_lock)
            {
                _records.Add(new TransmissionRecord
                {
                    ClientAppId = configuration.ClientInfo.ClientAppId,
                    Request = request,
                    EventTag = eventTag,
                    EventValue = eventValue,
                    Metadata = metadata,
                    DataClassificationId = dataClassificationId,
                    Status = new TransmissionStatus(id, TransmissionPhase.Queued),
                });
            }

            return Task.FromResult(id);
        }
    }
}
