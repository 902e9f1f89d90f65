/*
 * Counts the true flags passed in; (true, false, true) gives 2.
 */
using System;
using System.Linq;

namespace BelveTor.Helpers
{
    public static class BoolHelper
    {
        public static int MultiBoolResult(params bool[] values)
        {
            return values.Count((b) => b);
        }
    }
}
