/*
 * Carries a single TransmissionStatus, set in the constructor and read-only afterwards, as the
 * payload of the SDK's status-updated event.
 */
using System;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;

namespace Torritix.DTM.Client.Platinum
{
    /// <summary>
    /// Transmission Event related Information
    /// </summary>
    public class TransmissionUpdatedEventArgs : EventArgs
    {
        public TransmissionUpdatedEventArgs(TransmissionStatus status)
        {
            Status = status;
        }

        public TransmissionStatus Status { get; }
    }
}
