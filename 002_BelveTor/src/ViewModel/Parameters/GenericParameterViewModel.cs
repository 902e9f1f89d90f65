/*
 * Plain holders for a width parameter: an allowed range made of Upper and Lower floats, and a lock
 * flag that starts false.
 */
using System.Management.Instrumentation;

using log4net;

using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    public class WidthParameter
    {
        public WidthRange AllowedRange { get; set; }
        public bool IsLocked { get; set; } = false;
    }

    public class WidthRange
    {
        public float Upper { get; set; }
        public float Lower { get; set; }
    }
}
