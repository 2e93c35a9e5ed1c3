using System;
using System.Threading.Tasks;
using System.Threading;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.DTM.Client.Platinum
{
    /// <summary>
    /// The interface IPlatinumClientSdk
    /// </summary>
    public interface IPlatinumClientSdk
    {
        /// <summary>
        /// Initialize async
        /// </summary>
        /// <param name="appId">App Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Task of void</returns>
        Task InitializeAsync(ClientAppId appId, CancellationToken ct = default);

        /// <summary>
        /// Log an Event with no value async
        /// </summary>
        /// <param name="eventTag">EventTag string</param>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> LogEventAsync(
            string eventTag,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Log an event with a boolean state async
        /// </summary>
        /// <param name="eventTag">eventTag string</param>
        /// <param name="eventState">boolean event</param>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> LogEventAsync(
            string eventTag,
            bool eventState,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Log an event with a specified double value async
        /// </summary>
        /// <param name="eventTag">eventTag string</param>
        /// <param name="eventValue">double event value</param>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> LogEventAsync(
            string eventTag,
            double eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Log an event with a specified string value async
        /// </summary>
        /// <param name="eventTag">eventTag string</param>
        /// <param name="eventValue">string event value</param>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> LogEventAsync(
            string eventTag,
            string eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Log an event with a key-value paired data async
        /// </summary>
        /// <param name="eventTag">eventTag string</param>
        /// <param name="eventValue">A Collection of key-value paired event value</param>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> LogEventAsync(
            string eventTag,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> eventValue,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Ping Once async
        /// </summary>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> OneTimePingAsync(
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);


        /// <summary>
        /// Ping async
        /// </summary>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> HeartbeatAsync(
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Upload a text-based log file async
        /// </summary>
        /// <param name="logFilePath">Text-based log file path</param>
        /// <param name="customMetadata">Custom metadata associated with the file uploaded</param>
        /// <param name="dataClassificationId">DataClassification Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionId</returns>
        Task<TransmissionId> UploadTextLogFileAsync(
            string logFilePath,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> customMetadata,
            DataClassificationId dataClassificationId,
            CancellationToken ct = default);

        /// <summary>
        /// Get the status of a transmission phase async
        /// </summary>
        /// <param name="transmissionId">Transmission ID</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>TransmissionStatus</returns>
        Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Event that is fired when the transmission properties are updated
        /// </summary>
        event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        /// <summary>
        /// Subscribe to a transmission to get the status update of the transmission phase async
        /// </summary>
        /// <param name="transmissionId">Transmission ID</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Task of void</returns>
        Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default);

        /// <summary>
        /// Unsubscribe to a transmission to get the status update of the transmission phase async
        /// </summary>
        /// <param name="transmissionId">Transmission ID</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Task of void</returns>
        Task UnsubscribeFromTransmissionUpdatesAsync(TransmissionId transmissionId, CancellationToken ct = default);
    }
}
