/*
 * Walks up the visual tree from the given object, checking the object itself first. Returns the
 * first T it meets, or null once past the root.
 */
using System.Windows;

namespace BelveTor.ControlLibrary.UserControls.View
{
    public static class DependencyObjectExtensions
    {
        public static T GetVisualParent<T>(this DependencyObject child) where T : System.Windows.Media.Visual
        {
            while ((child != null) && !(child is T))
            {
                child = System.Windows.Media.VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }
    }
}
