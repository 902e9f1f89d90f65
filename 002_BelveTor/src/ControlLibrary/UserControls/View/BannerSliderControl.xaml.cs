using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerSliderControl.xaml: a slider, a text box and a spinner for the
    /// value of the BannerSliderControlViewModel in its DataContext. The slider's moves and the
    /// spinner's presses go to the view model's SliderScrubCommand and SpinCommand.
    /// </summary>
    public partial class BannerSliderControl : UserControl
    {
        public static readonly DependencyProperty SpinCommandProperty =
            DependencyProperty.Register("SpinCommand", typeof(ICommand), typeof(BannerSliderControl));

        public static readonly DependencyProperty SliderScrubCommandProperty =
            DependencyProperty.Register("SliderScrubCommand", typeof(ICommand), typeof(BannerSliderControl));

        public BannerSliderControl()
        {
            InitializeComponent();
            SetBinding(SpinCommandProperty, new Binding("SpinCommand"));
            SetBinding(SliderScrubCommandProperty, new Binding("SliderScrubCommand"));
        }

        public ICommand SpinCommand
        {
            get { return (ICommand)GetValue(SpinCommandProperty); }
            set { SetValue(SpinCommandProperty, value); }
        }

        public ICommand SliderScrubCommand
        {
            get { return (ICommand)GetValue(SliderScrubCommandProperty); }
            set { SetValue(SliderScrubCommandProperty, value); }
        }

        private void ValueSpinner_Spin(object sender, SpinEventArgs e)
        {
            if (SpinCommand != null)
            {
                SpinCommand.Execute(e);
            }
        }

        private void ValueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Moves that come from the view model's own SliderValue reach it too; it ignores them.
            if (SliderScrubCommand != null)
            {
                SliderScrubCommand.Execute(e);
            }
        }
    }
}
