/*
 * WPF user control whose code only builds its layout from paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTor.SensorNeighborhood.View
{
    public partial class ActiveConnectionView : UserControl
    {
        // Constructor
        public ActiveConnectionView()
        {
            // Without this call the control renders empty.
            InitializeComponent();
        }
    }
}
