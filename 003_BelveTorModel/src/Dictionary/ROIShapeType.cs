namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The shapes a region of interest can take: areas (Rectangle, Ellipse, Circle) and paths.
    /// </summary>
    public enum ROIShapeType
    {
        Rectangle,
        Ellipse,
        Circle,
        Line,
        Arc,
        LINE,
        PATH_LINE,
        PATH_ARC,
        LSROIPATHLINE,
    }
}
