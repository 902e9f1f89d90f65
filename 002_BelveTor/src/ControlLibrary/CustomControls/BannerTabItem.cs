/*
 * Tab item that adds two dependency properties for styles and bindings to read: an accessibility
 * tooltip string and a restricted flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTor.ControlLibrary.CustomControls
{
    public class BannerTabItem : TabItem
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so bindings read an empty string until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty AccessibilityTooltipProperty =
            DependencyProperty.Register("AccessibilityTooltip", typeof(string), typeof(BannerTabItem), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Defaults to false; the class itself never reads it.
        /// </summary>
        public static readonly DependencyProperty IsRestrictedProperty = DependencyProperty.Register("IsRestricted", typeof(bool),
                                                            typeof(BannerTabItem), new FrameworkPropertyMetadata(false));

        public BannerTabItem()
        {

        }

        public string AccessibilityTooltip
        {
            get { return (string)GetValue(AccessibilityTooltipProperty); }
            set
            {
                SetValue(AccessibilityTooltipProperty, value);
            }
        }

        public bool IsRestricted
        {
            get { return (bool)GetValue(IsRestrictedProperty); }
            set { SetValue(IsRestrictedProperty, value); }
        }
    }
}
