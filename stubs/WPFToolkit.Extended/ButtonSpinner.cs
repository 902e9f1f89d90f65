// Stand-in for ButtonSpinner, SpinEventArgs and SpinDirection of the Extended WPF Toolkit (Microsoft.Windows.Controls; not served by NuGet).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    /// <summary>
    /// Shows its content beside an up and a down button; each press (repeated while held) raises
    /// Spin with the button's direction.
    /// </summary>
    public class ButtonSpinner : ContentControl
    {
        static ButtonSpinner()
        {
            FrameworkElementFactory increase = new FrameworkElementFactory(typeof(RepeatButton));
            increase.SetValue(ContentControl.ContentProperty, "\u25B2");
            increase.SetValue(FrameworkElement.TagProperty, SpinDirection.Increase);
            FrameworkElementFactory decrease = new FrameworkElementFactory(typeof(RepeatButton));
            decrease.SetValue(ContentControl.ContentProperty, "\u25BC");
            decrease.SetValue(FrameworkElement.TagProperty, SpinDirection.Decrease);

            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(increase);
            buttons.AppendChild(decrease);

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(buttons);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            TemplateProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = root }));
        }

        public ButtonSpinner()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        public event EventHandler<SpinEventArgs> Spin;

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = e.OriginalSource as FrameworkElement;
            if (button == null || !(button.Tag is SpinDirection) || button.TemplatedParent != this)
                return;
            e.Handled = true;
            OnSpin(new SpinEventArgs((SpinDirection)button.Tag));
        }

        protected virtual void OnSpin(SpinEventArgs e)
        {
            EventHandler<SpinEventArgs> handler = Spin;
            if (handler != null)
                handler(this, e);
        }
    }
}
