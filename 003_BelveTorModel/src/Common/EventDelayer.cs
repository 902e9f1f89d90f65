/*
 * Batches events: Enqueue adds each event to a list under a lock and restarts a one-shot timer,
 * and when the timer fires the list is swapped for an empty one and handed to DelayedEvent
 * subscribers on a thread pool thread. With a maximum delay above zero, the wait is shortened so
 * the batch is due by the first queued time plus that maximum. The timer object is also the lock
 * that guards the list and the first-queued time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Gathers events and raises them as one DelayedEvent once none has come for the delay (or,
    /// with a maximum delay above zero, once the oldest has waited that long).
    /// </summary>
    public class EventDelayer<T> where T : EventArgs
    {
        private readonly TimeSpan _delay;
        private readonly TimeSpan _maximumDelay;
        private readonly ILog _log;
        private readonly Timer _timer;
        private List<T> _queued = new List<T>();
        /// <summary>
        /// Set when an event goes into an empty list; the maximum delay is measured from this time.
        /// </summary>
        private DateTime _firstQueued;

        /// <summary>
        /// No maximum delay and no logging, so each new event pushes the raise back by the full
        /// delay.
        /// </summary>
        public EventDelayer(TimeSpan delay) : this(delay, TimeSpan.Zero, null)
        {
        }

        public EventDelayer(TimeSpan delay, TimeSpan maximumDelay, ILog log)
        {
            _delay = delay;
            _maximumDelay = maximumDelay;
            _log = log;
            // Created with no due time, so the timer stays idle until the first Enqueue.
            _timer = new Timer(Timer_Elapsed);
        }

        public event EventHandler<DelayedEventArgs> DelayedEvent;

        /// <summary>
        /// The events waiting for the next DelayedEvent.
        /// </summary>
        public int Count
        {
            get { lock (_timer) return _queued.Count; }
        }

        public void Enqueue(object sender, T e)
        {
            lock (_timer)
            {
                if (_queued.Count == 0)
                    _firstQueued = DateTime.UtcNow;
                _queued.Add(e);
                TimeSpan wait = _delay;
                if (_maximumDelay > TimeSpan.Zero)
                {
                    // Example: delay 500 ms, maximum 2 s, first event at 0 s, this one at 1.8 s;
                    // left is 200 ms, so the wait drops from 500 to 200 ms. Once past the maximum,
                    // left is negative and the wait becomes zero.
                    TimeSpan left = _firstQueued + _maximumDelay - DateTime.UtcNow;
                    if (left < wait)
                        wait = left < TimeSpan.Zero ? TimeSpan.Zero : left;
                }
                // Each call restarts the countdown; the infinite period makes the callback run
                // once per Change.
                _timer.Change(wait, Timeout.InfiniteTimeSpan);
            }
            if (_log != null && _log.IsDebugEnabled)
                _log.DebugFormat("Enqueue {0}", e);
        }

        private void Timer_Elapsed(object state)
        {
            List<T> events;
            lock (_timer)
            {
                // Swapping the list under the lock lets events queued while the handlers run start
                // a new batch, so none is lost or raised twice.
                events = _queued;
                _queued = new List<T>();
            }
            if (events.Count == 0)
                return;
            // Handlers run outside the lock, so they may call Enqueue without blocking.
            var handler = DelayedEvent;
            if (handler != null)
                handler(this, new DelayedEventArgs(events));
        }

        /// <summary>
        /// The events gathered since the last DelayedEvent, in their order.
        /// </summary>
        public class DelayedEventArgs : EventArgs, IEnumerable<T>
        {
            private readonly List<T> _events;

            public DelayedEventArgs(List<T> events)
            {
                _events = events;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return _events.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
