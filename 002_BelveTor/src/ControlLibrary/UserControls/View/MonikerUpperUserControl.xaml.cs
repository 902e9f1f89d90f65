/*
 * A draggable label control with five gripper hit areas, each driven by its own GripperHandler.
 * Each handler's UI parent is one hit element, and its cursor parent is the whole control.
 * Position and zoom go through a single TransformGroup used as the control's RenderTransform. X, Y
 * and ZoomLevel update the translate and scale parts of that group. The shape selector, add/remove
 * icons, meaning icons and type icons are switched on and off through properties and Hide methods.
 * The shared add/remove container is recomputed whenever either icon changes. Dispose releases all
 * five handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using BelveTor.Model.Dictionary;

namespace BelveTor.ControlLibrary.UserControls.View
{
	public partial class MonikerUpperUserControl : UserControl, IGripper
	{
		/// <summary>
		/// The main grabber handler; it is the only handler that receives the zoom ScaleFactor, and
		/// its element is the one returned by Visual.
		/// </summary>
		GripperHandler _GripperHandler = new GripperHandler();
		GripperHandler _GripperHandlerShapeType = new GripperHandler();
		GripperHandler _GripperHandlerPreviousShape = new GripperHandler();
		GripperHandler _GripperHandlerNextShape = new GripperHandler();
		GripperHandler _GripperHandlerAddRemoveIcon = new GripperHandler();
		/// <summary>
		/// Translate is added to the group before scale, so scaling happens after translation,
		/// about the centre that X and Y set. With X = 100 and a scale of 0.5, the origin moves to
		/// 100 and then stays at 100.
		/// </summary>
		TranslateTransform _TranslateTransform = new TranslateTransform();
		ScaleTransform _ScaleTransform = new ScaleTransform();
		TransformGroup _TransformGroup = new TransformGroup();

		public MonikerUpperUserControl()
		{
			Init();
		}

		void Init()
		{
			// Must come first: the named gripper and icon elements used below are created by
			// InitializeComponent.
			InitializeComponent();

			// The grabber shows a move cursor; the four button-like grippers below show a finger
			// cursor.
			_GripperHandler.SetUIParent(_GripperGrabber);
			_GripperHandler.SetCursorParent(this);
			_GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;

			_GripperHandlerShapeType.SetUIParent(_GripperShapeType);
			_GripperHandlerShapeType.SetCursorParent(this);
			_GripperHandlerShapeType.CursorShape = GripperHandler.CursorShapeType.FINGER;

			_GripperHandlerPreviousShape.SetUIParent(_GripperPreviousShape);
			_GripperHandlerPreviousShape.SetCursorParent(this);
			_GripperHandlerPreviousShape.CursorShape = GripperHandler.CursorShapeType.FINGER;

			_GripperHandlerNextShape.SetUIParent(_GripperNextShape);
			_GripperHandlerNextShape.SetCursorParent(this);
			_GripperHandlerNextShape.CursorShape = GripperHandler.CursorShapeType.FINGER;

			_GripperHandlerAddRemoveIcon.SetUIParent(_GripperAddRemoveIcon);
			_GripperHandlerAddRemoveIcon.SetCursorParent(this);
			_GripperHandlerAddRemoveIcon.CursorShape = GripperHandler.CursorShapeType.FINGER;

			_TransformGroup.Children.Add(_TranslateTransform);
			_TransformGroup.Children.Add(_ScaleTransform);
			RenderTransform = _TransformGroup;

			// Starts with everything hidden. Clearing both icon flags also collapses their shared
			// container through UpdateAddRemoveIconGridVisibility.
			HideMeaning();
			HideType();
			ShapeSelectorIsVisible = false;
			AddIconIsVisible = false;
			RemoveIconIsVisible = false;			
		}

		public void HideMeaning()
		{
			// Hidden keeps each icon's layout space, unlike the Collapsed state used by the
			// selector and icon grids.
			_MonikerMeaningBarcodeLinear.Visibility = Visibility.Hidden;
			_MonikerMeaningFOV.Visibility = Visibility.Hidden;
			_MonikerMeaningLocate.Visibility = Visibility.Hidden;
			_MonikerMeaningMask.Visibility = Visibility.Hidden;
			_MonikerMeaningSearch.Visibility = Visibility.Hidden;
			_MonikerMeaningTeach.Visibility = Visibility.Hidden;
		}
		public void HideType()
		{
			_MonikerTypeArc.Visibility = Visibility.Hidden;
			_MonikerTypeBead.Visibility = Visibility.Hidden;
			_MonikerTypeCircle.Visibility = Visibility.Hidden;
			_MonikerTypeEllipse.Visibility = Visibility.Hidden;
			_MonikerTypeLine.Visibility = Visibility.Hidden;
			_MonikerTypeRectangle.Visibility = Visibility.Hidden;
		}

		public void ShowMeaning(ROIMeaningType meaning)
		{
			HideMeaning();
		}

		public void ShowPathType(ROIShapeType pathType)
		{
			HideType();
		}
		public void ShowShapeType(ROIShapeType shapeType)
		{
			HideType();
		}
		public void ShowBeadType()
		{
			HideType();
		}

		public bool ShapeSelectorIsVisible
		{
			get
			{
				// True only when exactly Visible; both Hidden and Collapsed read as false.
				return _ShapeSelectorStackPanel.Visibility == Visibility.Visible;
			}
			set
			{
				_ShapeSelectorStackPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool AddIconIsVisible
		{
			get
			{
				return _AddIconGrid.Visibility == Visibility.Visible;
			}
			set
			{
				_AddIconGrid.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				// The parent grid depends on both flags, so it has to be recomputed after each
				// change.
				UpdateAddRemoveIconGridVisibility();
			}
		}

		public bool RemoveIconIsVisible
		{
			get
			{
				return _RemoveIconGrid.Visibility == Visibility.Visible;
			}
			set
			{
				_RemoveIconGrid.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				UpdateAddRemoveIconGridVisibility();
			}
		}

		void UpdateAddRemoveIconGridVisibility()
		{
			// The container is visible if at least one icon is. For example, add false and remove
			// true gives Visible; both false gives Collapsed.
			_AddRemoveIconGrid.Visibility = (AddIconIsVisible || RemoveIconIsVisible) ? Visibility.Visible : Visibility.Collapsed;
		}

		public void SetTitle(string title)
		{
			_MonikerTextBlock.Text = title;
		}

		public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
		{
			_MonikerBackgroundPolygon.Fill = backGroundBrush;
			_MonikerBackgroundRectangle.Fill = backGroundBrush;

			_MonikerTextBlock.Foreground = textBrush;
		}

		public double HitTestOpacity
		{
			set
			{
				// Clamps the value to 0..1 before applying it to the five gripper elements only,
				// not the control itself. For example, 1.5 becomes 1.0 and -0.2 becomes 0.0.
				if (value < 0.0)
				{
					_GripperGrabber.Opacity = 0.0;
					_GripperShapeType.Opacity = 0.0;
					_GripperAddRemoveIcon.Opacity = 0.0;
					_GripperPreviousShape.Opacity = 0.0;
					_GripperNextShape.Opacity = 0.0;
				}
				else if (value > 1.0)
				{
					_GripperGrabber.Opacity = 1.0;
					_GripperShapeType.Opacity = 1.0;
					_GripperAddRemoveIcon.Opacity = 1.0;
					_GripperPreviousShape.Opacity = 1.0;
					_GripperNextShape.Opacity = 1.0;
				}
				else
				{
					_GripperGrabber.Opacity = value;
					_GripperShapeType.Opacity = value;
					_GripperAddRemoveIcon.Opacity = value;
					_GripperPreviousShape.Opacity = value;
					_GripperNextShape.Opacity = value;
				}
			}
		}

		public Model.Common.ZoomLevels.Entry ZoomLevel
		{
			set
			{
				// A null entry throws before any transform or handler is changed.
				if (value == null)
				{
					throw new ArgumentNullException("ZoomLevel == null");
				}

				// The scale is 0.05 times the entry's font size, so a FontSize of 20 gives 1.0 and
				// 10 gives 0.5.
				_ScaleTransform.ScaleX = 0.05 * value.FontSize;
				_ScaleTransform.ScaleY = 0.05 * value.FontSize;

				// Only the main grabber handler is told the zoom; the other four handlers are not.
				_GripperHandler.ZoomLevel = value.ScaleFactor;
			}
		}

		public double X
		{
			set
			{
				// The scale centre follows the translation, so zoom is anchored at the control's
				// placed origin rather than at 0,0.
				_TranslateTransform.X = value;
				_ScaleTransform.CenterX = value;
			}
		}

		public double Y
		{
			set
			{
				_TranslateTransform.Y = value;
				_ScaleTransform.CenterY = value;
			}
		}

		public GripperHandler GripperHandler
		{
			get { return _GripperHandler; }
		}

		public GripperHandler GripperHandlerShapeType
		{
			get { return _GripperHandlerShapeType; }
		}

		public GripperHandler GripperHandlerAddRemoveIcon
		{
			get { return _GripperHandlerAddRemoveIcon; }
		}

		public GripperHandler GripperHandlerPreviousShape
		{
			get { return _GripperHandlerPreviousShape; }
		}

		public GripperHandler GripperHandlerNextShape
		{
			get { return _GripperHandlerNextShape; }
		}

		public double VisibleArea
		{
			get
			{
				return 2.0;
			}
		}

		public System.Windows.Media.Visual Visual
		{
			get
			{
				// The grabber element serves as the IGripper visual.
				return _GripperGrabber;
			}
		}

		/// <summary>
		/// The explicit interface implementation forwards to the control's own Visibility, so
		/// hiding through IGripper hides the whole control.
		/// </summary>
		System.Windows.Visibility IGripper.Visibility
		{
			get
			{
				return this.Visibility;
			}
			set
			{
				this.Visibility = value;
			}
		}
		public System.Windows.Rect ViewPortRectangle
		{
			set
			{
				return;
			}
		}
		public void Dispose()
		{
			// Releases only the handlers; the transforms and visual elements are left as they are.
			_GripperHandler.Dispose();
			_GripperHandlerShapeType.Dispose();
			_GripperHandlerAddRemoveIcon.Dispose();
			_GripperHandlerPreviousShape.Dispose();
			_GripperHandlerNextShape.Dispose();
		}
	}
}
