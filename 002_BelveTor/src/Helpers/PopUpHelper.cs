using System.Windows;
using System.Windows.Media.Effects;

namespace BelveTor.Helpers
{
    /// <summary>
    /// Blurs the main window while a dialog is shown over it; calls nest, and the blur goes when
    /// the last dialog is closed.
    /// </summary>
    public static class PopUpHelper
    {
        private static int _BlurCount;

        public static void BlurParent()
        {
            Window parent = MainWindow();
            if (parent == null)
                return;
            if (_BlurCount++ == 0)
                parent.Effect = new BlurEffect { Radius = 4 };
        }

        public static void UnBlurParent()
        {
            Window parent = MainWindow();
            if (parent == null || _BlurCount == 0)
                return;
            if (--_BlurCount == 0)
                parent.Effect = null;
        }

        private static Window MainWindow()
        {
            return Application.Current == null ? null : Application.Current.MainWindow;
        }
    }
}
