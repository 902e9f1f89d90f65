using System;
using System.Collections.Concurrent;
using System.Threading;

namespace BelveTor.Model.Core
{
    /// <summary>
    /// Common part of the session's services: the ServiceEvent they report on, and one worker
    /// thread that runs the service's work items in order between StartThreads and StopThreads.
    /// </summary>
    public abstract class SensorServiceBase
    {
        private readonly string _ServiceName;
        private BlockingCollection<Action> _WorkQueue;
        private Thread _WorkerThread;

        public event EventHandler<ServiceEventArgs> ServiceEvent;

        protected SensorServiceBase(string serviceName)
        {
            _ServiceName = serviceName;
        }

        public virtual void StartThreads()
        {
            if (_WorkerThread != null)
            {
                return;
            }
            _WorkQueue = new BlockingCollection<Action>();
            _WorkerThread = new Thread(RunWorkItems);
            _WorkerThread.Name = _ServiceName;
            _WorkerThread.IsBackground = true;
            _WorkerThread.Start();
        }

        public virtual void StopThreads()
        {
            if (_WorkerThread == null)
            {
                return;
            }
            _WorkQueue.CompleteAdding();
            if (_WorkerThread != Thread.CurrentThread)
            {
                _WorkerThread.Join();
            }
            _WorkerThread = null;
        }

        /// <summary>
        /// Queues work for the worker thread; work posted before StartThreads or after
        /// StopThreads is dropped.
        /// </summary>
        protected void Post(Action work)
        {
            BlockingCollection<Action> queue = _WorkQueue;
            if (queue != null && !queue.IsAddingCompleted)
            {
                queue.Add(work);
            }
        }

        private void RunWorkItems()
        {
            foreach (Action work in _WorkQueue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    FireServiceEvent(e.Message, true);
                }
            }
        }

        protected void FireServiceEvent(string info, bool isFailure)
        {
            EventHandler<ServiceEventArgs> handler = ServiceEvent;
            if (handler != null)
            {
                handler(this, new ServiceEventArgs(_ServiceName, info, isFailure));
            }
        }
    }
}
