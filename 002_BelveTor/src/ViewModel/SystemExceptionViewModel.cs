using System;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// Tells the user of an exception nothing handled; the program closes its windows after.
    /// </summary>
    public class SystemExceptionViewModel : ViewModelBase
    {
        public SystemExceptionViewModel(IEventAggregator aggregator, Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
