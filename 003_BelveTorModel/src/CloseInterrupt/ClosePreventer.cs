using System;

namespace BelveTor.Model.CloseInterrupt
{
    /// <summary>
    /// For as long as it lives, asks the handler for its warnings whenever the application is
    /// about to close.
    /// </summary>
    public sealed class ClosePreventer : IDisposable
    {
        private readonly EventHandler<CloseRequestedEventArgs> _handler;

        public ClosePreventer(EventHandler<CloseRequestedEventArgs> handler)
        {
            _handler = handler;
            CloseInterruptManager.ApplicationInstance.CloseRequested += _handler;
        }

        public void Dispose()
        {
            CloseInterruptManager.ApplicationInstance.CloseRequested -= _handler;
        }
    }
}
