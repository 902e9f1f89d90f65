namespace BelveTor.UserControls.ViewModel
{
    using System.ComponentModel;
    using BelveTor.Model.Layouts;
    using BelveTor.ViewModel;
    using BelveTor.ViewModel.Parameters;

    /// <summary>
    /// Banner strobe panel.
    /// </summary>
    public class BannerStrobeControlViewModel : LayoutDataViewModel
    {
        /// <summary>
        /// Strobe mode.
        /// </summary>
        private EnumerationValueViewModel _mode;

        /// <summary>
        /// Strobe active level.
        /// </summary>
        private EnumerationValueViewModel _activeLevel;

        /// <summary>
        /// Strobe time duration.
        /// </summary>
        private BannerSliderControlViewModel _timeDuration;

        /// <summary>
        /// Time duration is expanded.
        /// </summary>
        private bool _timeDurationIsExpanded;

        /// <summary>
        /// Exposure delay.
        /// </summary>
        private BannerSliderControlViewModel _exposureDelay;

        /// <summary>
        /// Exposure delay is expanded.
        /// </summary>
        private bool _exposureDelayIsExpanded;

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public EnumerationValueViewModel Mode
        {
            get
            {
                return _mode;
            }
        }

        /// <summary>
        /// Gets the active level.
        /// </summary>
        /// <value>The active level.</value>
        public EnumerationValueViewModel ActiveLevel
        {
            get
            {
                return _activeLevel;
            }
        }

        /// <summary>
        /// Gets the time duration.
        /// </summary>
        /// <value>The time duration.</value>
        public BannerSliderControlViewModel TimeDuration
        {
            get
            {
                return _timeDuration;
            }
        }

        /// <summary>
        /// Gets a value indicating whether time duration is expanded.
        /// </summary>
        /// <value><c>true</c> if time duration is expanded; otherwise, <c>false</c>.</value>
        public bool TimeDurationIsExpanded
        {
            get
            {
                return _timeDurationIsExpanded;
            }

            private set
            {
                // Raising the change only on a real change keeps repeated mode notifications from
                // re-triggering the view's expand bindings.
                if (_timeDurationIsExpanded != value)
                {
                    _timeDurationIsExpanded = value;
                    // The string must match the property name exactly or the bound view never
                    // refreshes.
                    NotifyPropertyChanged("TimeDurationIsExpanded");
                }
            }
        }

        /// <summary>
        /// Gets the exposure delay.
        /// </summary>
        /// <value>The exposure delay.</value>
        public BannerSliderControlViewModel ExposureDelay
        {
            get
            {
                return _exposureDelay;
            }
        }

        /// <summary>
        /// Gets a value indicating whether exposure delay is expanded.
        /// </summary>
        /// <value><c>true</c> if exposure delay is expanded; otherwise, <c>false</c>.</value>
        public bool ExposureDelayIsExpanded
        {
            get
            {
                return _exposureDelayIsExpanded;
            }

            private set
            {
                if (_exposureDelayIsExpanded != value)
                {
                    _exposureDelayIsExpanded = value;
                    NotifyPropertyChanged("ExposureDelayIsExpanded");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BannerStrobeControlViewModel"/> class.
        /// </summary>
        /// <param name="toolVM">Tool view model.</param>
        /// <param name="layoutDataAggregate">Layout data aggregate.</param>
        public BannerStrobeControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
            // The aggregate keys must exist in the layout data; mode and active level are cast to
            // LayoutData because the enumeration view models take that type, while the sliders
            // take the entry as it is.
            _mode = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["StrobeMode"]);
            _activeLevel = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["StrobeActiveLevel"]);
            _timeDuration = new BannerSliderControlViewModel(toolVM, layoutDataAggregate["StrobeTimeDuration"]);
            _exposureDelay = new BannerSliderControlViewModel(toolVM, layoutDataAggregate["ExposureDelay"]);
            // Runs once before the handler is attached, so both flags match the mode the layout
            // data starts with; without it they would stay false until the first mode change.
            UpdateExpanded(this, null);
            // Any property change on the mode re-evaluates the flags, not only a change of its
            // value; the setters below skip the notification when a flag keeps its value.
            _mode.PropertyChanged += new PropertyChangedEventHandler(UpdateExpanded);
        }

        /// <summary>
        /// Updates the expanded value.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void UpdateExpanded(object sender, PropertyChangedEventArgs e)
        {
            // With no mode value selected the flags keep whatever they last held instead of
            // collapsing both controls.
            if (Mode.ParameterValue != null)
            {
                // Only the time-based mode uses a fixed strobe duration, so the duration control
                // is shown just for that mode.
                TimeDurationIsExpanded = Mode.ParameterValue.TextID.Equals("TimeBased");
                // The delay applies to both time-based and exposure-based strobes; any other mode
                // hides it.
                ExposureDelayIsExpanded = Mode.ParameterValue.TextID.Equals("TimeBased") || Mode.ParameterValue.TextID.Equals("ExposureBased");
            }
        }
    }
}
