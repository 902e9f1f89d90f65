namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// What a bead region may be: its number of clicks, its width, the spacing of its clicks, the
    /// distance at which its ends close into a loop, the area its clicks stay in, and whether it
    /// follows the part's offset and rotation.
    /// </summary>
    public class ROIBeadRules : ROIAreaRules
    {
        public uint MinClickCount { get; set; } = 1;

        public uint MaxClickCount { get; set; } = uint.MaxValue;

        public float MinWidth { get; set; } = 1;

        public float MaxWidth { get; set; } = float.MaxValue;

        public float MinPointDistance { get; set; }

        public float MaxBeadLength { get; set; } = float.MaxValue;

        public float CloseLoopDistance { get; set; }

        public ROITransrotType TransrotType { get; set; }
    }
}
