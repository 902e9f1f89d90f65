/*
 * Lookless slider-like control that exposes orientation, snapping and range values for its
 * template to bind to, and takes its default style from its own type. When a template is applied,
 * it looks up a Track part and a selection range part by name and keeps them in fields. No
 * coercion or validation is registered, so a Value outside Minimum to Maximum, or a Minimum above
 * Maximum, is stored exactly as given.
 */
#region using

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#endregion

namespace BelveTor.ControlLibrary.CustomControls
{
    public class BannerSlider : Control
    {
        #region Constants

        /// <summary>
        /// Template part names: template elements need exactly these x:Name values to be found in
        /// OnApplyTemplate.
        /// </summary>
        private const string PART_ElementSelectionRange = "PART_SelectionRange";
        private const string PART_ElementTrack = "PART_Track";

        #endregion

        #region Static Fields

        /// <summary>
        /// Assigned in the static constructor rather than inline, so each property is registered
        /// there before the style key override runs.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;
        
        public static readonly DependencyProperty IsSnapToTickEnabledProperty;
        public static readonly DependencyProperty MaximumProperty;
        public static readonly DependencyProperty MinimumProperty;
        public static readonly DependencyProperty SmallChangeProperty;
        public static readonly DependencyProperty ValueProperty;
        
        #endregion

        #region Public Properties

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool IsSnapToTickEnabled
        {
            get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Both fields stay null until a template is applied. They also stay null when the template
        /// lacks the named part or that part has another type.
        /// </summary>
        private FrameworkElement _selectionRange;
        private Track _track;

        #endregion

        #region Constructors and Destructors

        static BannerSlider()
        {
            // Registered without metadata, so defaults come from the type: horizontal orientation,
            // false for snapping and 0 for the range properties.
            OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(BannerSlider));
            IsSnapToTickEnabledProperty = DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(BannerSlider));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(BannerSlider));
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(BannerSlider));
            SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(BannerSlider));
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(BannerSlider));

            // Points the default style lookup at this type, so a theme style keyed on BannerSlider
            // supplies the template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(BannerSlider),
                new FrameworkPropertyMetadata(typeof(BannerSlider)));
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            // The base call comes first so the new template is in place before its named parts are
            // looked up.
            base.OnApplyTemplate();

            // The as cast gives null instead of throwing when PART_Track is absent or is not a
            // Track.
            this._track = this.GetTemplateChild(PART_ElementTrack) as Track;
            this._selectionRange = this.GetTemplateChild(PART_ElementSelectionRange) as FrameworkElement;
        }

       
        #endregion
    }
}
