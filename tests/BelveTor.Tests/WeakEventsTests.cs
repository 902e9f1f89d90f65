/*
 * Checks PropertyChangedWeakSubscribe: the model holds the subscriber only weakly. A live
 * subscriber gets each change through a handler that receives the subscriber, the sender and the
 * arguments. Once the GC has collected the subscriber, the next raise unsubscribes it from the
 * model. Model counts its invocation list, so the test can see that the handler was removed.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelveTor.Common.WeakEvents;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// A view model's weak subscription to a model's PropertyChanged.
    /// </summary>
    public class WeakEventsTests
    {
        private class Model : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public int Subscribers
            {
                // The number of delegates attached, or 0 when none are.
                get { return PropertyChanged == null ? 0 : PropertyChanged.GetInvocationList().Length; }
            }

            public void Raise(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private class Subscriber
        {
            public readonly List<string> Seen = new List<string>();
        }

        [Fact]
        public void LiveSubscriber_GetsEachChange()
        {
            var model = new Model();
            var subscriber = new Subscriber();
            // The handler receives the subscriber as its first argument, so it needs no capture
            // that would keep the subscriber alive.
            model.PropertyChangedWeakSubscribe(subscriber, (t, s, e) => t.Seen.Add(e.PropertyName));

            model.Raise("PendingValue");

            Assert.Equal(new[] { "PendingValue" }, subscriber.Seen);
        }

        [Fact]
        public void CollectedSubscriber_IsDroppedOnTheNextChange()
        {
            var model = new Model();
            // Subscribed from a thread that has ended, so no stack slot of this one keeps the
            // subscriber alive under a conservative collector.
            WeakReference subscriber = null;
            // The subscription is made on another thread, which has ended after Join, so no stack
            // slot of this one can still reach the subscriber.
            Thread subscribing = new Thread(() => subscriber = Subscribe(model));
            subscribing.Start();
            subscribing.Join();
            // Up to 10 collection rounds, stopping as soon as the subscriber is gone.
            for (int i = 0; i < 10 && subscriber.IsAlive; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.False(subscriber.IsAlive);

            // The test expects this raise to find the collected target and detach the handler,
            // leaving no subscribers.
            model.Raise("PendingValue");

            Assert.Equal(0, model.Subscribers);
        }

        /// <summary>
        /// NoInlining keeps the subscriber local to this call's own frame, so only the returned
        /// WeakReference points to it afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference Subscribe(Model model)
        {
            var subscriber = new Subscriber();
            model.PropertyChangedWeakSubscribe(subscriber, (t, s, e) => t.Seen.Add(e.PropertyName));
            return new WeakReference(subscriber);
        }
    }
}
