using System;
using System.IO;
using System.Threading; // for Timer
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;  //for DispatcherTimer


using Microsoft.Practices.Prism.PubSubEvents;  // EventAggregator
using BelveTor.Events;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Image;
using BelveTor.Languages;
using BelveTor.ViewModel;
using BelveTor.Converters;
using BelveTor.Enums;

namespace BelveTor.iVuScreen.ViewModel
{
    /// <summary>
    /// ViewModel for emulator pop up window
    /// </summary>
    public class iVuScreenViewModel : ViewModelBase
    {
        private readonly iVuPEGScreenChannel    _iVuPEGChannel;             // iVu sensor PEG screen
        private int                             _iVuPEGScreensReceived;     // number of iVu PEG screen buffers received
        private bool                            _IsVisible = false;
        private bool                            _IsEmulator = false;


        private readonly MemoryStream _PEGImageStream;
        private readonly BinaryReader _PEGImageReader;

        private IEventAggregator _Aggregator;

        /// <summary>
        /// client-server delegates
        /// </summary>
        public delegate void DisconnectViewHandler();
        public delegate void ConnectViewHandler();

        /// <summary>
        /// if you change these definitions, check Emulator Image.rc to make sure they match
        /// </summary>      
        private enum PEGKey
        {
            PK_HOME         = 602,
            PK_END          = 603,
            PK_PGUP         = 604,
            PK_PGDN         = 605,
            PK_LNUP         = 606,
            PK_LNDN         = 607,
            PK_LEFT         = 608,
            PK_RIGHT        = 609,
        };
        
        /// <summary>
        /// Size of the byte array that backs _PEGImageStream and receives each copied frame. One
        /// 320 x 240 screen at 2 bytes per pixel needs 153600 bytes, so a whole frame fits with
        /// room to spare.
        /// </summary>
        private const int                       D500_FRAME_BYTES = 1000000;
        private const int                       PEG_SCREEN_WIDTH = 320;
        private const int                       PEG_SCREEN_HEIGHT = 240;

        private string                          _EmulatorPath = "";
        private string                          _EmulatorWorkingDirectory  = "";
        private DisplayImage                    _PEGImage = new DisplayImage(PEG_SCREEN_WIDTH, PEG_SCREEN_HEIGHT, 0, 0, 2);
        private readonly byte[]                 _PEGImageBuffer = new byte[D500_FRAME_BYTES];
        private bool                            _MouseCaptured = false;
        private bool                            _BezelSelected = true;
        /// <summary>
        /// The refresh timer is a DispatcherTimer, so every tick and every display update runs on
        /// the UI thread.
        /// </summary>
        private static readonly int             DISPLAY_REFRESH_MSEC = 5;
        private static readonly int             ZOOM_LEVEL_NUMBER = 5;

        private DispatcherTimer                 _DisplayRefreshTimer = new DispatcherTimer();
        private double                          _Scale = 1.0;
        /// <summary>
        /// Starts at construction time, so a mouse down within 200 ms of creating the view model is
        /// ignored too.
        /// </summary>
        private DateTime _timeLastMouseUp = DateTime.Now;

        #region Events
        public event DisconnectViewHandler DisconnectView;
        private void FireiVuScreenViewDisconnectEvent()
        {
            if (DisconnectView != null)
            {
                DisconnectView();
            }
        }

        public event ConnectViewHandler ConnectView;
        private void FireiVuScreenViewConnectEvent()
        {
            if (ConnectView != null)
            {
                ConnectView();
            }
        }

        public delegate void Win32WindowDisposedHandler();      // client-server delegates
        public event Win32WindowDisposedHandler Win32WindowDisposed;
        public void FireWin32WindowDisposedEvent()
        {
            if (Win32WindowDisposed != null)
                Win32WindowDisposed();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Disconnect
        /// </summary>
        public void DisconnectEmulator()
        {
            FireiVuScreenViewDisconnectEvent();
        }

        /// <summary>
        /// Connect
        /// </summary>
        public void ConnectEmulator()
        {
            FireiVuScreenViewConnectEvent();
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Constructor. Opens a window for viewing the iVu PEG-Gadgeteer screen. This is an optional, built-in
        /// virtual sensor which only functions if an iVu PEG-Gadgeteer hardware emulator is available.
        /// </summary>
        /// <param name="aggregator">event aggragator</param>
        /// <param name="ivuPEGScreenChannel">the PEG channel to monitor</param>
        public iVuScreenViewModel(IEventAggregator aggregator, iVuPEGScreenChannel ivuPEGScreenChannel)
        {
            if (aggregator == null)
            {
                throw new ArgumentNullException("aggregator");
            }
            _iVuPEGChannel = ivuPEGScreenChannel;

            // The stream and reader wrap _PEGImageBuffer itself, so they see whatever
            // CopyCachedBuffer writes into that array. Field initializers allocate the buffer
            // before this constructor runs.
            _PEGImageStream = new MemoryStream(_PEGImageBuffer);
            _PEGImageReader = new BinaryReader(_PEGImageStream);

            _Aggregator = aggregator;

            _DisplayRefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, DISPLAY_REFRESH_MSEC);
            _DisplayRefreshTimer.Tick += OnDisplayRefreshTimerElapsed;
            _DisplayRefreshTimer.Start();
        }
        #region override methods

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        public override void Dispose()
        {
            // disable external operation
            IsEmulator = false;
            IsVisible = false;

            // notify view to close screen if open
            FireiVuScreenViewDisconnectEvent();

            // close the readers and streams
            if (_PEGImageStream != null) { _PEGImageStream.Close(); }
            if (_PEGImageReader != null) { _PEGImageReader.Close(); }

            // A second Dispose, for example after KickOffSensor has already disposed, finds the
            // timer null and skips this block. Closing an already closed MemoryStream does
            // nothing.
            if (_DisplayRefreshTimer != null)
            {
                _DisplayRefreshTimer.Stop();
                _DisplayRefreshTimer = null;
            }
        }
        #endregion // override methods

        /// <summary>
        /// Refresh the contents of the bitmap when a new frame has been received. Called on each display refresh timer tick.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">event args</param>
        private void OnDisplayRefreshTimerElapsed(object sender, EventArgs e)
        {
            int         bytesSaved;
            int         newFramesReceived;
            bool        fromClient;
            
            // The timer is stopped for the length of the tick, so a slow copy or bitmap update
            // cannot stack up ticks. It is restarted only at the end; the kickoff path returns
            // without restarting it.
            _DisplayRefreshTimer.Stop();


            // check for sensor kickoff
            if (_iVuPEGChannel.KickoffDetected)
            {
                KickOffSensor();
                // The flag is cleared after KickOffSensor has read KickoffReason. KickOffSensor
                // also disposes this view model, so no further ticks follow.
                _iVuPEGChannel.KickoffDetected = false;
                return;
            }

            // get the number of frames received: if it's changed since the last check update the display
            newFramesReceived = _iVuPEGChannel.TotalFramesReceived;
            // Frames are handled only when the channel count has grown. Several frames arriving
            // within one 5 ms tick produce a single update from the latest cached buffer.
            if (newFramesReceived > _iVuPEGScreensReceived)
            {
                // copy the cached buffer locally and convert to 8-bit and 16-bit rasters for fast display update
                if (_iVuPEGChannel.CopyCachedBuffer(_PEGImageBuffer, D500_FRAME_BYTES, 0, out bytesSaved, out fromClient) && (bytesSaved > 0) && !fromClient)
                {
                    // update the image, then signal a new image so that the Image Source gets updated...
                    _PEGImage.Update565Image(_PEGImageBuffer, PEG_SCREEN_WIDTH, PEG_SCREEN_HEIGHT);
                    NotifyPropertyChanged("PEGScreen");
                }
                _iVuPEGScreensReceived = newFramesReceived;     // use 'newFramesreceived' as this value could increment during display update
            }
            
            _DisplayRefreshTimer.Start();
        }

        // Initiates sensor 'kickoff' i.e. emulate what the server does during a physical kickoff.
        private void KickOffSensor()
        {
            String text = "";

            // The home tab is requested before the disconnect is published. The alert below then
            // appears after the main window has left the sensor view.
            _Aggregator.GetEvent<RequestTabEvent>().Publish(GlobalEnums.MainTabPageID.HOME_PAGE_ID);
            _Aggregator.GetEvent<DisconnectSensorEvent>().Publish(null);

            // The following values should match those in iVuCommPEGScreenChannel.cs
            DeviceStatus.KickoffReasonType type = (DeviceStatus.KickoffReasonType)_iVuPEGChannel.KickoffReason;
            TextKey heading = TextKey.NONE;
            bool disconnect = false;

            switch(type)
            {
            case DeviceStatus.KickoffReasonType.IVU_USER_INITIATED_KICKOFF:
                heading = TextKey.USER_INIT_KICKOFF;
                break;
            case DeviceStatus.KickoffReasonType.IVU_USER_INITIATED_SHUTDOWN:
                heading = TextKey.USER_INIT_SHUTDOWN;
                break;
            case DeviceStatus.KickoffReasonType.IVU_VISION_PROGRAM_EXCEPTION:
                heading = TextKey.PROGRAM_EXCEPTION;
                break;
            case DeviceStatus.KickoffReasonType.IVU_CONNECTION_TIMEOUT:
                heading = TextKey.TCPIP_CONNECT_FAIL;
                break;
            case DeviceStatus.KickoffReasonType.IVU_VISION_CALLBACK_FAILURE:
                heading = TextKey.GENERIC_KICKOFF;
                break;
            case DeviceStatus.KickoffReasonType.IVU_VISION_GENERIC_ALERT:
                heading = TextKey.GENERIC_KICKOFF;
                // Only the generic alert takes this path. Its body omits the "info not available"
                // suffix.
                disconnect = true;
                break;
            default:
                // unexpected KickoffReason - use default
                break;
            }

            AlertWindowViewModel alertVm = new AlertWindowViewModel(false);
            alertVm.HeaderText = TextKey.NOTICE;
            text = heading == TextKey.NONE ? "" : LanguageConverter.ConvertTextKey(heading);

            // for non-standard kickoff reason, don't include info text
            if (disconnect)
            {
                alertVm.BodyTextString = text;
            }
            else
            {
                alertVm.BodyTextString = text + " " + LanguageConverter.ConvertTextKey(TextKey.INFO_NOT_AVAIL);
            }

            // Ok timeout is defined to be 15 seconds
            Timer timer = null;
            // One-shot timer: due after 15000 ms, and a period of 0 means it fires once. The
            // callback runs on a thread-pool thread, closes the alert with Cancel, then disposes
            // the timer. timer is declared first so the lambda can reference it.
            timer = new Timer((o) => { if (alertVm != null) { alertVm.CloseWindow(MessageBoxResult.Cancel); } if (timer != null) { timer.Dispose(); } }, null, 15000, 0);

            AlertWindowViewModel.Show(alertVm);

            // Dispose stops the refresh timer and fires DisconnectView, which closes the screen
            // after a kickoff.
            Dispose();
        }

        public double ImageHeight
        {
            // Twice the PEG size times the scale, plus one pixel. This matches the 2x zoom in
            // SendCursorData and the 200 percent bezel. At scale 1.0 it is 481, and ImageWidth is
            // 641.
            get { return PEG_SCREEN_HEIGHT * 2 * _Scale + 1; }
        }

        public double ImageWidth
        {
            get { return PEG_SCREEN_WIDTH * 2 * _Scale + 1; }
        }

        private void SendCursorData(object sender, MouseEventArgs args, iVuPEGScreenChannel.CursorEventType cursorEventType)
        {
            ushort PEGScreenX;                              // copy of PEG screen X coord to send to cursor event
            ushort PEGScreenY;                              // copy of PEG screen Y coord to send to cursor event
        
            // sender is the WPF Image, get X and Y relative to the Image
            PEGScreenX = Convert.ToUInt16((args.GetPosition(sender as System.Windows.Controls.Image).X) / _Scale / 2); // 2x zoom
            PEGScreenY = Convert.ToUInt16((args.GetPosition(sender as System.Windows.Controls.Image).Y) / _Scale / 2);

            _iVuPEGChannel.UpdateCursorEvent(cursorEventType, PEGScreenX, PEGScreenY);
        }

        /// <summary>
        /// mouse down handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">event args</param>
        public void OnMouseDown(object sender, RoutedEventArgs args)
        {
            // Presses within 200 ms of the last release are dropped. This limits how fast cursor
            // events are queued to the channel.
            if (DateTime.Now - _timeLastMouseUp < TimeSpan.FromMilliseconds(200))//prevents input thread overload. server side would also need one
                return;

            // Only the first press sends LEFT_BUTTON_DOWN; further presses wait for OnMouseUp to
            // clear the flag.
            if (!_MouseCaptured)
            {
                _MouseCaptured = true;
                SendCursorData(sender, args as MouseEventArgs, iVuPEGScreenChannel.CursorEventType.LEFT_BUTTON_DOWN);

                // capture mouse input
                Keyboard.Focus(sender as IInputElement);
            }
        }

        /// <summary>
        /// mouse move handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">event args</param>
        public void OnMouseMove(object sender, RoutedEventArgs args)
        {
            if (_MouseCaptured)
            {
                SendCursorData(sender, args as MouseEventArgs, iVuPEGScreenChannel.CursorEventType.MOUSE_MOVE);
            }
        }

        /// <summary>
        /// mouse up handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">event args</param>
        public void OnMouseUp(object sender, RoutedEventArgs args)
        {
            if (_MouseCaptured)
            {
                SendCursorData(sender, args as MouseEventArgs, iVuPEGScreenChannel.CursorEventType.LEFT_BUTTON_UP);
            }
            // Cleared even when no press was captured, so the state always ends as "not captured"
            // after a release.
            _MouseCaptured = false;

            // Read by OnMouseDown for the 200 ms press throttle.
            _timeLastMouseUp = DateTime.Now;
        }

        /// <summary>
        /// text input handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        public void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0)
            {
                // Only the first UTF-16 code unit is sent. Any later characters of a
                // multi-character composition are dropped.
                UInt16 charCode = e.Text[0];
                _iVuPEGChannel.SendKeyboardKey(sender, charCode);
            }

            // Marked handled even when the text is empty.
            e.Handled = true;
        }

        /// <summary>
        /// key down handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only these navigation keys are translated to PEGKey codes. All other keys return
            // without setting Handled, so they keep normal routing and can still raise text input.
            switch (e.Key)
            {
                case Key.Home:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_HOME);
                    break;

                case Key.End:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_END);
                    break;

                case Key.PageUp:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_PGUP);
                    break;

                case Key.PageDown:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_PGDN);
                    break;

                case Key.Left:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_LEFT);
                    break;

                case Key.Right:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_RIGHT);
                    break;

                case Key.Up:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_LNUP);
                    break;

                case Key.Down:
                    _iVuPEGChannel.SendKeyboardKey(sender, (ushort)PEGKey.PK_LNDN);
                    break;

                default:
                    return;
            }

            e.Handled = true;
        }
        #endregion private methods

        #region public properties

        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (value == _IsVisible)
                {
                    return;
                }

                _IsVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Is emulator connection established?
        /// </summary>
        public bool IsEmulator
        {
            get { return _IsEmulator; }
            set 
            {
                if (value == _IsEmulator)
                {
                    return;
                }

                _IsEmulator = value;
                NotifyPropertyChanged("IsEmulator");
                // ChangeRange is derived from _IsEmulator, so it is re-notified together with
                // IsEmulator.
                NotifyPropertyChanged("ChangeRange");

            }
        }

        /// <summary>
        /// Path to emulator
        /// </summary>
        public string EmulatorPath
        {
            get { return _EmulatorPath; }
            set 
            {
                if (value == _EmulatorPath)
                {
                    return;
                }

                _EmulatorPath = value;
                NotifyPropertyChanged("EmulatorPath");
            }
        }


        /// <summary>
        /// Path to emulator working directory
        /// </summary>
        public string EmulatorWorkingDirectory
        {
            get { return _EmulatorWorkingDirectory; }
            set 
            {
                if (value == _EmulatorWorkingDirectory)
                {
                    return;
                }

                _EmulatorWorkingDirectory = value;
                NotifyPropertyChanged("EmulatorWorkingDirectory");
            }
        }

        /// <summary>
        /// bezel visibility check box
        /// </summary>
        public bool BezelSelected
        {
            get { return _BezelSelected; }
            set 
            {
                if (_BezelSelected != value)
                {
                    _BezelSelected = value;

                    // notify Bezel Visibility change
                    NotifyPropertyChanged("BezelVisibility");
                }
            }
        }

        /// <summary>
        /// bezel image visibility
        /// </summary>
        public Visibility BezelVisibility
        {
            get
            {
                return BezelSelected ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        /// <summary>
        /// bezel image
        /// </summary>
        public string BezelSource
        {
            get { return "/Vision_Manager;component/Images/iVuBezelZoom200Percent.png"; }
        }


        /// <summary>
        /// PEG screen image
        /// </summary>
        public ImageSource PEGScreen
        {
            get { return _PEGImage.DisplayBitmap; }
        }

        public int ChangeRange
        {
            get
            {
                // 2 while the emulator connection is established, otherwise 1.
                return _IsEmulator ? 2 : 1;
            }
        }

        public double Scale
        {
            get 
            { 
                return _Scale; 
            }
            set
            {
                if (value != _Scale)
                {
                    _Scale = value;
                    // ImageWidth and ImageHeight are derived from _Scale, so they are raised along
                    // with Scale.
                    NotifyPropertyChanged("Scale");
                    NotifyPropertyChanged("ImageWidth");
                    NotifyPropertyChanged("ImageHeight");
                }
            }
        }



        #endregion
    }
}
