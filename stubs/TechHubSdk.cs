// Stand-in for the TechHub SDK's assemblies (DCF.Common and Torritix.TechHub): the identifiers,
// the transmission status and the exceptions that the plug-in uses, written from its callers.
using System;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace DCF.Common.ErrorHandling
{
    /// <summary>
    /// An error of the transmission platform
    /// </summary>
    public class DtpException : Exception
    {
        /// <summary>
        /// An error with its message
        /// </summary>
        public DtpException(string message) : base(message)
        {
        }
    }
}

namespace Torritix.TechHub.Sdk.Exceptions.Configuration
{
    /// <summary>
    /// The client application is already registered
    /// </summary>
    public class ClientAlreadyRegisteredException : Exception
    {
    }
}

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>
    /// Identifies a client application
    /// </summary>
    public sealed record ClientAppId(Guid Value);

    /// <summary>
    /// Identifies a transmission
    /// </summary>
    public sealed record TransmissionId(Guid Value);

    /// <summary>
    /// Identifies a data classification
    /// </summary>
    public sealed record DataClassificationId(Guid Value);
}

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission
{
    /// <summary>
    /// The phases of a transmission
    /// </summary>
    public enum TransmissionPhase
    {
        /// <summary>
        /// Waiting to be sent
        /// </summary>
        Queued,

        /// <summary>
        /// Sent to the service
        /// </summary>
        Sent
    }

    /// <summary>
    /// A transmission and its phase
    /// </summary>
    public sealed record TransmissionStatus(TransmissionId TransmissionId, TransmissionPhase Phase);
}
