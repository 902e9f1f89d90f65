namespace BelveTor.Common
{
    /// <summary>
    /// The layer that draws one tool's regions of interest over the image.
    /// </summary>
    public interface IToolROIs
    {
    }
}
