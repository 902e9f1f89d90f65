using System.Windows.Controls;

namespace BelveTor.ControlLibrary.CustomControls
{
    /// <summary>
    /// Text block for a control's fixed label text.
    /// </summary>
    public class StaticText : TextBlock
    {
    }
}
