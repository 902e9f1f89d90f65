using System;

namespace BelveTor.Model.DeviceDictionary
{
    /// <summary>
    /// A dictionary service finished loading its dictionary from the sensor, or failed to.
    /// </summary>
    public class DictionaryEventArgs : EventArgs
    {
        public DictionaryEventArgs(bool isLoaded, string info)
        {
            IsLoaded = isLoaded;
            Info = info;
        }

        public bool IsLoaded { get; private set; }

        public string Info { get; private set; }
    }
}
