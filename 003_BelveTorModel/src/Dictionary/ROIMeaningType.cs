namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// What a tool's region is for; it sets how the region is drawn. The controls spell some
    /// meanings differently; each spelling shares the meaning's value.
    /// </summary>
    public enum ROIMeaningType
    {
        Unknown,
        Central,
        Mask,
        MASK = Mask,
        MASK_BINARY,
        MASTER,
        TeachPaint,
        TEACH_MATCH,
        BATCH_TEACH,
        NFLP_TEACH,
    }
}
