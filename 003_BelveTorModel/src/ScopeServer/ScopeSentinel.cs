using System;

namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// Sets a scope channel for the length of a using block and puts its previous state back on
    /// dispose.
    /// </summary>
    public sealed class ScopeSentinel : IDisposable
    {
        private readonly ScopeChannel _Channel;
        private readonly bool _PreviousState;

        public ScopeSentinel(ScopeChannel channel, bool state)
        {
            _Channel = channel;
            _PreviousState = channel.State;
            channel.State = state;
        }

        public void Dispose()
        {
            _Channel.State = _PreviousState;
        }
    }
}
