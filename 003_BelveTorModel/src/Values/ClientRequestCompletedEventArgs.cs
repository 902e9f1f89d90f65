/*
 * Carries a data value's state to ClientRequestCompleted handlers; CompleteRequest passes Unknown
 * instead of the state when the sensor refused the request.
 */
using System;

namespace BelveTor.Model.Values
{
    public class ClientRequestCompletedEventArgs : EventArgs
    {
        private readonly DataValueState _DataValueState;

        public ClientRequestCompletedEventArgs(DataValueState dataValueState)
        {
            _DataValueState = dataValueState;
        }

        public DataValueState DataValueState
        {
            get { return _DataValueState; }
        }
    }
}
