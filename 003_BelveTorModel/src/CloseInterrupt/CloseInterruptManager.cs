using System;
using System.Collections.Generic;

namespace BelveTor.Model.CloseInterrupt
{
    /// <summary>
    /// Collects the warnings of whatever would be lost by a close: one instance for closing the
    /// application, one for closing the connection to the sensor.
    /// </summary>
    public class CloseInterruptManager
    {
        public static readonly CloseInterruptManager ApplicationInstance = new CloseInterruptManager();

        public static readonly CloseInterruptManager ConnectionInstance = new CloseInterruptManager();

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Asks every subscriber; an empty list means the close loses nothing.
        /// </summary>
        public List<CloseWarning> QueryWarnings()
        {
            var e = new CloseRequestedEventArgs();
            var handler = CloseRequested;
            if (handler != null)
            {
                handler(this, e);
            }
            return e.Warnings;
        }

        /// <summary>
        /// Subscribes without keeping the subscriber alive; the handler gets the subscriber as its
        /// first argument, and the subscription is dropped once the subscriber is collected.
        /// </summary>
        public void CloseRequestedWeakSubscribe<TSubscriber>(TSubscriber subscriber,
            Action<TSubscriber, object, CloseRequestedEventArgs> handler) where TSubscriber : class
        {
            var weakSubscriber = new WeakReference<TSubscriber>(subscriber);
            EventHandler<CloseRequestedEventArgs> listener = null;
            listener = (s, e) =>
            {
                TSubscriber target;
                if (weakSubscriber.TryGetTarget(out target))
                    handler(target, s, e);
                else
                    CloseRequested -= listener;
            };
            CloseRequested += listener;
        }
    }
}
