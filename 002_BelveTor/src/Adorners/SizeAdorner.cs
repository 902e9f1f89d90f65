using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BelveTor.Adorners
{
    /// <summary>
    /// Shows "width x height" of the item being resized, below it, while its resize thumb is
    /// dragged.
    /// </summary>
    public class SizeAdorner : Adorner
    {
        private readonly ContentControl _item;

        public SizeAdorner(ContentControl item)
            : base(item)
        {
            _item = item;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var text = new FormattedText(
                string.Format(CultureInfo.CurrentCulture, "{0:0} x {1:0}", _item.ActualWidth, _item.ActualHeight),
                CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.White);
            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(0, _item.ActualHeight + 2, text.Width + 4, text.Height));
            drawingContext.DrawText(text, new Point(2, _item.ActualHeight + 2));
        }
    }
}
