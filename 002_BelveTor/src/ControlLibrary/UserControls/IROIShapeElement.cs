using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// A region drawn as a shape (rectangle, ellipse, circle); its value as edited on screen.
    /// </summary>
    public interface IROIShapeElement
    {
        ROIShape WorkingValue { get; set; }
    }
}
