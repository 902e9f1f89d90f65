/*
 * Code-behind for a window that starts a window drag on left-button mouse-down, so the user can
 * move the window with the mouse.
 */
using System.Windows;
using System.Windows.Input;

namespace BelveTor.View
{
    /// <summary>
    /// Interaction logic for ZoomView.xaml
    /// </summary>
    public partial class ZoomView
    {
        public ZoomView()
        {
            InitializeComponent();
        }

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
