/*
 * Holds a whole dotted IPv4 address as one string on a user control, so callers can bind it with a
 * single property.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    public partial class IPv4AddressControl
    {
        public static DependencyProperty IPAddressTextProperty = DependencyProperty.Register("IPAddressText",
            typeof(string), typeof(IPv4AddressControl),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "0.0.0.0",
                BindsTwoWayByDefault = true
            }
            );

        public IPv4AddressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IPAddressText - This binding takes one full IP Address eg.192.168.0.0
        /// </summary>
        public string IPAddressText
        {
            get => (string) GetValue(IPAddressTextProperty);
            // Going through SetValue rather than a field lets bindings see the new text.
            set => SetValue(IPAddressTextProperty, value);
        }
    }
}
