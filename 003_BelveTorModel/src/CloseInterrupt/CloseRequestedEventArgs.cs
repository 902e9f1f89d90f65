using System;
using System.Collections.Generic;

namespace BelveTor.Model.CloseInterrupt
{
    /// <summary>
    /// Asks the subscribers of a close whether anything would be lost; each adds its warnings.
    /// </summary>
    public class CloseRequestedEventArgs : EventArgs
    {
        private readonly List<CloseWarning> _Warnings = new List<CloseWarning>();

        public List<CloseWarning> Warnings
        {
            get { return _Warnings; }
        }
    }
}
