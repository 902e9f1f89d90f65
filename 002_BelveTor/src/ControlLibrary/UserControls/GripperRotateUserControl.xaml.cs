using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls {
    public partial class GripperRotateUserControl : UserControl {
        private readonly GripperHandler _GripperHandler = new GripperHandler();
        private bool _ParentSelected;

        /// <summary>
        /// Routes the grabber ellipse's mouse input to the shared handler, with this control as the
        /// cursor owner. Hit testing on the control itself starts off, so only the handler's wiring
        /// decides interaction.
        /// </summary>
        public GripperRotateUserControl() {
            InitializeComponent();
            _GripperHandler.SetUIParent(_GripperGrabber);
            _GripperHandler.SetCursorParent(this);
            IsHitTestVisible = false;
        }

        public bool ParentSelected {
            get {
                return _ParentSelected;
            }
            set {
                // Skips redundant visibility updates when the selection state is set to the value
                // it already has.
                if (_ParentSelected != value) {
                    _ParentSelected = value;
                    UpdateDisplayState();
                }
            }
        }

        private void UpdateDisplayState() {
            if (ParentSelected) {
                _GripperGrid.Visibility = Visibility.Visible;
            } else {
                // Hidden, not Collapsed, keeps the handle's layout space while its region is
                // unselected, so the surrounding layout does not shift on selection.
                _GripperGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the color scheme.
        /// </summary>
        /// <param name="backGroundBrush">The back ground brush.</param>
        /// <param name="textBrush">The text brush.</param>
        public void SetColorScheme(Brush backGroundBrush, Brush textBrush) {
            _GripperSymbolRotateArrow.Stroke = backGroundBrush;
            _GripperRing.Stroke = backGroundBrush;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled {
            // Shadows UIElement.IsEnabled: this reports and sets visibility only, and disabling
            // collapses the whole control rather than hiding it.
            get {
                return Visibility == Visibility.Visible;
            }
            set {
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the hit test opacity.
        /// </summary>
        public double HitTestOpacity {
            set {
                // Clamps to the valid opacity range, for example 1.5 becomes 1.0 and -0.2 becomes
                // 0.0. A transparent fill at any opacity still takes hits.
                if (value < 0.0)
                    _GripperGrabber.Opacity = 0.0;
                else if (value > 1.0)
                    _GripperGrabber.Opacity = 1.0;
                else
                    _GripperGrabber.Opacity = value;
            }
        }

        /// <summary>
        /// Gets or sets the visible area.
        /// </summary>
        /// <value>The visible area.</value>
        public double VisibleArea {
            get {
                // Always zero, whatever the zoom level.
                return 0.0;
            }
        }

        /// <summary>
        /// Sets the zoom level.
        /// </summary>
        /// <value>The zoom level.</value>
        public ZoomLevels.Entry ZoomLevel {
            set {
                // A null entry throws before any size is touched, so the parts never end up with
                // mixed sizes.
                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                // Symbol, ring and grabber share one size so the hit area matches what is drawn.
                _GripperSymbol.Width = value.GripperSize;
                _GripperSymbol.Height = value.GripperSize;
                _GripperRing.Width = value.GripperSize;
                _GripperRing.Height = value.GripperSize;
                _GripperGrabber.Width = value.GripperSize;
                _GripperGrabber.Height = value.GripperSize;
            }
        }

        /// <summary>
        /// Gets the main visual.
        /// </summary>
        public Visual Visual {
            get {
                return _GripperGrabber;
            }
        }

        /// <summary>
        /// Releases the gripper handler.
        /// </summary>
        public void Dispose() {
            // Only the handler is released; the control stays usable in the visual tree.
            _GripperHandler.Dispose();
        }

        /// <summary>
        /// Gets the <see cref="GripperHandler"/>.
        /// </summary>
        public GripperHandler GripperHandler {
            get {
                return _GripperHandler;
            }
        }
    }
}
