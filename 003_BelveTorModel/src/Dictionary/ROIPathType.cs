/*
 * Defines path kinds with explicit, non-consecutive numeric values.
 */
namespace BelveTor.Model.Dictionary
{
    public enum ROIPathType
    {
        /// <summary>
        /// Zero is the value an unassigned field of this enum holds.
        /// </summary>
        Undefined = 0,
        Line = 100,
        ARC = 120,
    }
}
