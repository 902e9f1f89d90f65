/*
 * WPF user control code-behind whose constructor builds the visual tree declared in its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
              public UserControl1()
        {
            // Loads the XAML-defined content; without this call the control would show nothing.
            InitializeComponent();
        }


    }
}
