using System;
using System.Diagnostics;
using System.Threading;


namespace BelveTor.Helpers
{
    /// <summary>
    /// Callback informs another thread when your work is complete
    /// </summary>
    /// <example>
    ///     using(Callback callback = new Callback())
    ///     { // using will call Dispose on the callback object automatically, do not call Dispose manually
    ///         // Some Job
    ///         callback.Complete(null);
    ///         callback.WaitOrThrow();
    ///     }
    /// </example>

    public class Callback : IDisposable
    {
        /// <summary>
        /// Starts at zero with a maximum of one, so WaitOrThrow blocks until the first Complete.
        /// </summary>
        private SemaphoreSlim _Slim = new SemaphoreSlim(0, 1);
        private Exception _Exception;

        [DebuggerHidden]
        public void Complete(Exception exception)
        {
            // The exception is stored before the release so the waiter sees it once woken.
            this._Exception = exception;
            var localSemaphore = Interlocked.CompareExchange(ref _Slim, null, null);
            // After Dispose this does nothing, so a late Complete does not throw.
            if (localSemaphore != null) { localSemaphore.Release(); }
        }

        [DebuggerHidden]
        public void WaitOrThrow()
        {
            var localSemaphore = Interlocked.CompareExchange(ref _Slim, null, null);
            if (localSemaphore == null)
            {
                throw new System.ObjectDisposedException("Cannot call WaitOrThrow after calling Dispose");
            }
            // A second Complete before this wait would go over the maximum count of one and throw
            // SemaphoreFullException.
            localSemaphore.Wait();
            var localException = Interlocked.CompareExchange(ref _Exception, null, null);
            if (localException != null)
            {
                // Rethrown with its original stack trace kept.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(localException).Throw();
            }
        }

        [DebuggerHidden]
        public void Dispose()
        {
            // Exchange makes sure only one caller disposes the semaphore.
            var localSemaphore = Interlocked.Exchange(ref _Slim, null);
            if (localSemaphore != null)
            {
                localSemaphore.Dispose();
                _Slim = null;
            }
        }
    }
}
