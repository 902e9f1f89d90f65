using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace BelveTor.Common
{
    /// <summary>
    /// Counts the finalized objects by the name they report, to find view models that are never
    /// collected; Print logs the counts.
    /// </summary>
    public static class DisposedObjectsTest
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Dictionary<string, int> _counts = new Dictionary<string, int>();

        /// <summary>
        /// Called from finalizers, so on the finalizer thread.
        /// </summary>
        public static void Add(string name)
        {
            lock (_counts)
            {
                int count;
                _counts.TryGetValue(name, out count);
                _counts[name] = count + 1;
            }
        }

        public static void Print()
        {
            lock (_counts)
            {
                foreach (KeyValuePair<string, int> entry in _counts)
                    Log.DebugFormat("{0} finalized {1} time(s)", entry.Key, entry.Value);
            }
        }
    }
}
