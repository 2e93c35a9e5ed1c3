/*
 * Adapts delegates to the IObserver contract so callers can pass lambdas wherever an observer is
 * needed. Every callback is optional: the shorter constructors chain down to the three-argument
 * one and pass null for the handlers they leave out. Each On method calls its delegate only when
 * one was given, so a missing handler turns that notification into a no-op rather than an error.
 */
using System;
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
    /// Message Observer
    /// </summary>
    /// <typeparam name="Message">Message Type</typeparam>
    class Observer<Message> : IObserver<Message>
    {
        private readonly Action<Message> _onNext;
        private readonly Action<Exception> _onError;
        private readonly Action _onCompleted;

        public Observer(Action<Message> onNext) : this(onNext, null)
        {
        }

        public Observer(Action<Message> onNext, Action<Exception> onError) : this(onNext, onError, null)
        {
        }

        /// <summary>
        /// Any of the three delegates may be null, and nothing here checks them, because each On
        /// method uses a null-conditional call.
        /// </summary>
        public Observer(Action<Message> onNext, Action<Exception> onError, Action onCompleted)
        {
            _onNext = onNext;
            _onError = onError;
            _onCompleted = onCompleted;
        }

        /// <summary>
        /// On complete event
        /// </summary>
        public void OnCompleted()
        {
            _onCompleted?.Invoke();
        }

        /// <summary>
        /// On error event
        /// </summary>
        /// <param name="error">Error</param>
        public void OnError(Exception error)
        {

            _onError?.Invoke(error);
        }

        /// <summary>
        /// OnNext event
        /// </summary>
        /// <param name="value">Value</param>
        public void OnNext(Message value)
        {
            // The delegate runs on whatever thread the source calls OnNext from.
            _onNext?.Invoke(value);
        }
    }
}
