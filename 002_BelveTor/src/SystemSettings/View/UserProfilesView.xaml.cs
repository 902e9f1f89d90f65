/*
 * Code-behind for a WPF user control that caches a grey brush and, as each checkbox loads, makes
 * the checkbox's BulletChrome ignore clicks and turn grey when its bound profile state is DENIED.
 * This only happens when the OS minor version is at most 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Windows.Themes;
using BelveTor.ControlLibrary.UserControls.View;
using BelveTor.Model;
using BelveTor.SystemSettings.ViewModel;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for UserProfilesView.xaml
    /// </summary>
    public partial class UserProfilesView : UserControl
    {
        private readonly Brush _BannerTextGreyBrush;

        public UserProfilesView()
        {
            // Runs before InitializeComponent, so the control's own XAML resources aren't loaded
            // yet and the key must resolve from an ancestor or application resource.
            _BannerTextGreyBrush = FindResource("BannerTextGrey") as Brush;
            InitializeComponent();
        }

        private void _CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // Only the minor number is checked, so versions 6.1 and 10.0 both pass.
            if (Environment.OSVersion.Version.Minor <= 1)
            {
                var cbBullet =
                    BannerCheckBoxControl.FindDescendantByType(sender as Visual, typeof (BulletChrome)) as BulletChrome;
                if (cbBullet != null)
                {
                    var bannerViewModel = DataContext as UserProfilesViewModel;
                    var profileState = cb.DataContext as UserProfilesViewModel.ProfileState;
                    // If either DataContext isn't the expected type, the checkbox is left
                    // unchanged.
                    if (bannerViewModel != null && profileState != null &&
                        profileState.State == Model.UserProfiles.USER_CLASS_STATE.DENIED)
                    {
                        // Stops clicks reaching the bullet, and the brushes below make it look
                        // disabled.
                        cbBullet.IsHitTestVisible = false;
                        cbBullet.Background = _BannerTextGreyBrush;
                        cbBullet.BorderBrush = _BannerTextGreyBrush;
                    }
                }
            }
        }
    }
}
