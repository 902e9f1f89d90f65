/*
 * Hosts the main window's code-behind: it moves the sensor image area between its normal place on
 * the sensor screen and a maximized grid, toggles a borderless topmost full-window mode, handles
 * keyboard shortcuts, and opens single-instance status and debug-log windows. Once the window has
 * loaded, every change of the view model's IsFullScreenMode calls ToggleFullImageMode, as Ctrl+F11
 * does. The saved Last* bounds carry state from entering to leaving the borderless mode. The two
 * window fields are null whenever no such window is open, which limits each to one instance.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using BelveTor.Model;
using BelveTor.ViewModel;
using BelveTor.Services;
using BelveTor.Model.UserProfiles;
using BelveTor.Common.WeakEvents;
using System.Windows.Media.Imaging;
using BelveTor.Events;
using System.Windows.Interop;
using log4net;
using BelveTor.Networking;
using BelveTor.Model.CloseInterrupt;
using BelveTor.SystemDebugLog;
using System.Windows.Controls.Primitives;
using BelveTor.SensorScreen.View;
using BelveTor.SensorScreen.ViewModel;

namespace BelveTor.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Style reapplied when the borderless full-window mode is left, since entering that mode
        /// clears Style.
        /// </summary>
        Style _style;

        public MainWindow()
        {
            InitializeComponent();
            // The icon and the view model subscription wait for Loaded, so DataContext must
            // already be a MainWindowViewModel by then.
            this.Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Non-null only while the status dialog is open; its Closed handler resets it, so Ctrl+F4
        /// never opens a second copy.
        /// </summary>
        SensorConnectionStatusDialogView _sensorConnectionStatusDialog = null;
        /// <summary>
        /// Non-null only while the debug log window is open; Ctrl+Shift+L returns early while it is
        /// set.
        /// </summary>
        Window _systemDebugLogWindow = null;

        void MainWindow_Loaded(object sender, RoutedEventArgs eventArgs)
        {
            Uri iconUri = new Uri("pack://application:,,,/Images/Vision Manager 64x64.ico", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri, BitmapCreateOptions.None, BitmapCacheOption.None);

            var data = this.DataContext as MainWindowViewModel;
            // Reacts to any change of IsFullScreenMode, in either direction; ToggleFullImageMode
            // picks the direction from MaximizedImageAreaVisibility, not from the new property
            // value.
            data.PropertyChangedWeakSubscribe(this, (t, s, e) =>
            {
                if (e.PropertyName == nameof(MainWindowViewModel.IsFullScreenMode))
                {
                    this.ToggleFullImageMode();
                }
            });
        }

        /// <summary>
        /// Window bounds and state saved on entering the borderless mode and restored on the next
        /// plain F11.
        /// </summary>
        double LastHeight;
        double LastWidth;
        double LastTop;
        double LastLeft;
        WindowState LastState;

        /// <summary>
        /// MaximizedImageAreaVisibility acts as the mode flag: Collapsed means the ImageAreaView
        /// sits at index 0 of the sensor screen grid, Visible means it sits at index 0 of
        /// _MaximizedImageAreaGrid.
        /// </summary>
        internal void ToggleFullImageMode()
        {
            var vm = (this.DataContext as MainWindowViewModel);
            ImageAreaView imageAreaView = null;
            if (vm != null)
            {
                if (vm.MaximizedImageAreaVisibility == Visibility.Collapsed)
                {
                    vm.MaximizedImageAreaVisibility = Visibility.Visible;
                    imageAreaView = _SensorScreenView._SensorImageAndResultsGrid.Children[0] as ImageAreaView;
                    if (imageAreaView == null)
                        return;
                    // Move the control to the larger Grid
                    _SensorScreenView._ResultAndInputsGrid.Visibility = Visibility.Collapsed;
                    // The full-screen summary view inside the image area shows the same test
                    // summary while the sensor screen's results grid is hidden; its DataContext is
                    // cleared again on the way back.
                    var testResultsVM = (_SensorScreenView.DataContext as SensorScreenViewModel).TestSummaryVM;
                    imageAreaView._TestResultsInFullScreenSummaryView.DataContext = testResultsVM;
                    // A WPF element can have only one parent panel, so it is removed from the old
                    // grid before it is inserted into the new one.
                    _SensorScreenView._SensorImageAndResultsGrid.Children.RemoveAt(0);
                    _MaximizedImageAreaGrid.Children.Insert(0, imageAreaView);
                    // Set the ToggleButton State
                    imageAreaView._FullImageViewButton.IsChecked = true;
                    // Carries the expander state onto the toggle button; the reverse branch copies
                    // it back onto the expander.
                    imageAreaView._TestSummaryViewButton.IsChecked = _SensorScreenView.TestSummaryExpander.IsExpanded;
                    // Inspection ROIs cannot be interacted with while maximized and are re-enabled
                    // when the view moves back.
                    imageAreaView._InspectionROIsItemsControl.IsEnabled = false;
                }
                else
                {
                    imageAreaView = _MaximizedImageAreaGrid.Children[0] as ImageAreaView;
                    if (imageAreaView == null)
                        return;
                    // In a profile restricted to full-screen mode, leaving that mode also
                    // disconnects the sensor and returns to the main tab.
                    if (vm.UserProfileEnabledOn.FullScreenModeOnly)
                    {
                        imageAreaView._FullImageViewButton.IsChecked = false;
                        // If the view model raises a change here, the Loaded handler re-enters
                        // this method while the view is still maximized, and that nested call
                        // performs the move back.
                        vm.IsFullScreenMode = false;
                        // The nested call has already moved the view back and disconnected.
                        if (vm.MaximizedImageAreaVisibility == Visibility.Collapsed)
                            return;
                        var data = _SensorScreenView.DataContext as SensorScreenViewModel;
                        // Disconnects the sensor whose descriptor the sensor screen's controller
                        // holds, through the home screen's neighborhood command.
                        vm.HomeScreenVM.SensorNeighborhoodVM.SensorDisconnectCommand.Execute(((IInspectionNotifier)data.SensorController).Sensor.Descriptor);
                        mainTab.IsSelected = true;
                    }

                    // Move the control back
                    _MaximizedImageAreaGrid.Children.RemoveAt(0);
                    _SensorScreenView._SensorImageAndResultsGrid.Children.Insert(0, imageAreaView);
                    _SensorScreenView._ResultAndInputsGrid.Visibility = Visibility.Visible;
                    // Set the ToggleButton State
                    _SensorScreenView.TestSummaryExpander.IsExpanded = imageAreaView._TestSummaryViewButton.IsChecked == true;
                    // Setting Collapsed last marks the normal layout, so the next call maximizes
                    // again.
                    vm.MaximizedImageAreaVisibility = Visibility.Collapsed;
                    imageAreaView._FullImageViewButton.IsChecked = false;
                    imageAreaView._TestSummaryViewButton.IsChecked = false;

                    imageAreaView._TestResultsInFullScreenSummaryView.DataContext = null;
                    imageAreaView._InspectionROIsItemsControl.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Dispatches the window's keyboard shortcuts on key release; most branches compare
        /// Keyboard.Modifiers exactly, so extra modifier keys change or block a shortcut.
        /// </summary>
        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                // An exact match is required: Ctrl+Shift+F11 falls to the else branch and toggles
                // the borderless window instead of the image mode.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Under a full-screen-only profile the image mode is driven through the view
                    // model, so Ctrl+F11 is ignored.
                    if ((this.DataContext as MainWindowViewModel).UserProfileEnabledOn.FullScreenModeOnly)
                        return;
                    ToggleFullImageMode();
                }
                else
                {
                    // WindowStyle.None doubles as the marker that the borderless mode is active.
                    if (this.WindowStyle != WindowStyle.None)
                    {
                        this.Style = null;
                        LastHeight = this.Height;
                        LastWidth = this.Width;
                        LastState = this.WindowState;
                        LastTop = this.Top;
                        LastLeft = this.Left;

                        this.Topmost = true;
                        this.Top = 0;
                        this.Left = 0;
                        // Passing through Normal makes the maximize happen after the border is
                        // removed, so a window that was already maximized is maximized again in
                        // its borderless form.
                        this.WindowState = WindowState.Normal;
                        this.WindowStyle = WindowStyle.None;
                        this.WindowState = WindowState.Maximized;

                        this.ResizeMode = ResizeMode.NoResize;
                    }
                    else
                    {
                        this.Style = _style;
                        this.WindowStyle = WindowStyle.SingleBorderWindow;
                        // The state is restored before the saved bounds are applied, so the bounds
                        // land on the restored window.
                        this.WindowState = LastState;
                        this.ResizeMode = ResizeMode.CanResizeWithGrip;

                        this.Topmost = false;
                        this.Top = LastTop;
                        this.Left = LastLeft;
                        this.Width = LastWidth;
                        this.Height = LastHeight;
                    }
                }
            }
            else if (e.Key == Key.F4)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    MainWindowViewModel mvm = null;
                    if (this.DataContext is MainWindowViewModel)
                    {
                        mvm = this.DataContext as MainWindowViewModel;

                        if (_sensorConnectionStatusDialog == null)
                        {
                            _sensorConnectionStatusDialog = new SensorConnectionStatusDialogView();

                            // The dialog is owned by the application's main window and bound to
                            // the same view model as this window.
                            _sensorConnectionStatusDialog.Owner = Application.Current.MainWindow;
                            _sensorConnectionStatusDialog.DataContext = mvm;
                            _sensorConnectionStatusDialog.Closed += (s, ev) =>
                            {
                                _sensorConnectionStatusDialog = null;
                            };

                            _sensorConnectionStatusDialog.Show();
                        }

                    }
                }
            }
            else if (e.Key == Key.F6)
            {
                // F6, with any modifiers, flips AutoProductChange only when the release type is
                // "ENG"; otherwise it does nothing.
                if (Versions.RELEASE_TYPE == "ENG")
                {
                    MainWindowViewModel mvm = null;
                    if (this.DataContext is MainWindowViewModel)
                    {

                        mvm = this.DataContext as MainWindowViewModel;
                        if (!mvm.AutoProductChange)
                            mvm.AutoProductChange = true;
                        else
                            mvm.AutoProductChange = false;
                    }
                }

            }
            else if (e.SystemKey == Key.T)
            {
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey, which
                // is why these branches test SystemKey.
                if (Keyboard.Modifiers == ModifierKeys.Alt)
                {
                    if (this.DataContext is MainWindowViewModel)
                    {
                        (this.DataContext as MainWindowViewModel).SensorScreenVM.Snap();
                    }
                }
            }
            else if (e.SystemKey == Key.Oem2)
            {
                if (Keyboard.Modifiers == ModifierKeys.Alt)
                {
                    if (this.DataContext is MainWindowViewModel)
                    {
                        (this.DataContext as MainWindowViewModel).OpenHelp();
                    }
                }
            }
            else if (e.SystemKey == Key.H)
            {
                if (Keyboard.Modifiers == ModifierKeys.Alt)
                {
                    MainWindowViewModel.DumpXMLErrorCodesFile();
                }
            }
            else if (e.Key == Key.L)
            {
                // Masks for Ctrl and Shift only, so Ctrl+Shift+Alt+L also matches, unlike the
                // exact comparisons above.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
                {
                    MainWindowViewModel mvm = this.DataContext as MainWindowViewModel;
                    // There is nothing to show without a live log source, so no window opens.
                    if (mvm.SystemSettingsVM == null || mvm.SystemSettingsVM.SystemDebugLogLive == null)
                    {
                        return;
                    }

                    if (_systemDebugLogWindow != null)
                        return;

                    _systemDebugLogWindow = new Window();

                    _systemDebugLogWindow.Owner = Application.Current.MainWindow;
                    _systemDebugLogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Manual sizing keeps the fixed 1000 by 700 size regardless of content.
                    _systemDebugLogWindow.SizeToContent = SizeToContent.Manual;
                    _systemDebugLogWindow.Width = 1000;
                    _systemDebugLogWindow.Height = 700;

                    Grid _Grid = new Grid();

                    BelveTor.SystemDebugLog.LiveView view = new LiveView();

                    _Grid.Children.Add(view);

                    _systemDebugLogWindow.Background = (SolidColorBrush)Application.Current.Resources["BannerFillGrey"];
                    _systemDebugLogWindow.Content = _Grid;
                    // LiveView inherits this DataContext and binds to the live debug log.
                    _systemDebugLogWindow.DataContext = mvm.SystemSettingsVM.SystemDebugLogLive; ;

                    _systemDebugLogWindow.Closed += (s, logArgs) =>
                    {
                        _systemDebugLogWindow = null;
                    };

                    // Close on MVM.Close() event
                    WeakEventManager<CloseInterruptManager, CloseRequestedEventArgs>.AddHandler(CloseInterruptManager.ConnectionInstance, "CloseRequested", new EventHandler<CloseRequestedEventArgs>(ConnectionInstance_CloseRequested));
                    _systemDebugLogWindow.Show();
                }
            }
        }

        /// <summary>
        /// Closes any open debug log window when the connection's close interrupt fires, then drops
        /// its own registration with the weak event manager.
        /// </summary>
        private void ConnectionInstance_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            if (_systemDebugLogWindow != null)
            {
                _systemDebugLogWindow.Close();
            }
            WeakEventManager<CloseInterruptManager, CloseRequestedEventArgs>.RemoveHandler(CloseInterruptManager.ConnectionInstance, "CloseRequested", new EventHandler<CloseRequestedEventArgs>(ConnectionInstance_CloseRequested));
        }


        /// <summary>
        /// Changing SelectedIndex raises SelectionChanged, which runs the handler below.
        /// </summary>
        public void LoadPage(int tabIndex)
        {
            MainTabControl.SelectedIndex = tabIndex;
        }

        /// <summary>
        /// Records the selected page in the view model, then shows the inspection buttons only when
        /// a sensor descriptor is active and the home tab is not selected; while auto-exposure
        /// runs, their visibility is left unchanged.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = this.DataContext as MainWindowViewModel;
            data.MainTabPageID = MainTabControl.SelectedIndex;

            if (data.SensorScreenVM != null && data.SensorScreenVM.IsAutoExposing == true)
                return;

            // Assumes SensorSession is a SessionService; with no active descriptor the buttons are
            // hidden on every tab.
            if (((SessionService)data.SensorSession).ActiveDescriptor == null)
            {
                InspectionButtonGrid.Visibility = Visibility.Collapsed;
            }
            else
                InspectionButtonGrid.Visibility = MainTabControl.SelectedIndex == (int)(MainTabPage.HomeTab) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
