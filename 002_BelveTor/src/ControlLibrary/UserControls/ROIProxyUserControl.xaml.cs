/*
 * Hosts a tool's ROI visual elements in one grid and, unless the type is NoApplyTransRot, moves
 * and rotates that grid to follow the parent tool's position-correction value. The constructor
 * finds the tool's TransrotUsed data value, puts a translate-then-rotate transform group on the
 * grid and subscribes to the value's PropertyChanged; Dispose undoes both steps. When ActualValue
 * changes, the handler copies dx, dy, dtheta and the rotation centre into the transforms and
 * passes dtheta to each added element. Elements are kept in a list alongside the grid's children,
 * and GlobalVisibility is pushed to each listed element.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;

namespace BelveTor.ControlLibrary.UserControls
{
	#region ROIProxyUserControl

	public partial class ROIProxyUserControl : IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Elements in the order they were added; the Barcode correction in the handler relies on
		/// index 0 being the rectangle.
		/// </summary>
		private readonly List<IROIVisualElement> _ROIVisualElements = new List<IROIVisualElement>();
		private readonly Tool _ParentTool;
		private readonly ROITransrotType _TransrotType;
		/// <summary>
		/// Stays null when the type is NoApplyTransRot; Dispose uses that null to know nothing was
		/// subscribed or attached.
		/// </summary>
		private readonly TransrotValue _TransrotValue;
		/// <summary>
		/// Translate is added before rotate, so the shift is applied first and the rotation about
		/// rotX, rotY then acts on already shifted coordinates.
		/// </summary>
		private readonly TransformGroup _DeviceTransformGroup = new TransformGroup();
		private readonly RotateTransform _DeviceRotateTransform = new RotateTransform();
		private readonly TranslateTransform _DeviceTranslateTransform = new TranslateTransform();

		#endregion

		#region Constructor

		public ROIProxyUserControl(Tool parentTool, ROITransrotType transrotType)
		{
			if (parentTool == null)
			{
				throw new ArgumentNullException("parentTool");
			}

			InitializeComponent();

            _ParentTool = parentTool;
            _TransrotType = transrotType;

            // With NoApplyTransRot the grid keeps no render transform and no handler is attached,
            // so the elements never follow the correction.
            if (_TransrotType != ROITransrotType.NoApplyTransRot)
			{
				// The value is looked up by its full dictionary path; a missing value or one of
				// another type stops construction with an exception instead of leaving the control
				// half wired.
				DataValue tempTR = _ParentTool.GetDataValue("Sensor.Inspection.Tools.Base.Results.TransrotUsed");
				if (tempTR == null)
				{
					throw new Exception("TransRot data value not found...");
				}

				if (!(tempTR is TransrotValue))
				{
					throw new Exception("TransRot data value type mismatch...");
				}

				_TransrotValue = tempTR as TransrotValue;

                _DeviceTransformGroup.Children.Add(_DeviceTranslateTransform);
                _DeviceTransformGroup.Children.Add(_DeviceRotateTransform);
                _MainGrid.RenderTransform = _DeviceTransformGroup;

                // The handler is attached last, once the transforms are on the grid, and is not
                // called here, so the grid stays untransformed until the first ActualValue change.
                _TransrotValue.PropertyChanged += OnParentToolTranrotPropertyChanged;
            }  
        }

        #endregion

		#region IDisposable

		public void Dispose()
		{
            // Only undoes what the constructor set up; with NoApplyTransRot there is nothing to
            // detach.
            if (_TransrotValue != null)
            {
                _TransrotValue.PropertyChanged -= OnParentToolTranrotPropertyChanged;

                _MainGrid.RenderTransform = null;
                _DeviceTransformGroup.Children.Remove(_DeviceTranslateTransform);
                _DeviceTransformGroup.Children.Remove(_DeviceRotateTransform);
            }
        }

		#endregion

		#region Method: OnParentToolTranrotPropertyChanged

		private void OnParentToolTranrotPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
            // Only ActualValue changes move the grid; other property names are ignored.
            if (e.PropertyName == "ActualValue")
            {
                // Barcode rotation correction
                if (_ParentTool.ToolType.TextID == "Barcode")
                {
                    // For a Barcode tool the first added element is taken as the rectangle. If
                    // no element has been added yet, the correction is skipped.
                    var vis = _ROIVisualElements.Count > 0 ? _ROIVisualElements[0] as ROIShapeRectangleUserControl : null;
                    if (vis != null)
                    {
                        // The rectangle value is cloned and reassigned instead of edited in place,
                        // so the rectangle's WorkingValue setter runs; the angle is negated, e.g.
                        // dtheta 15 gives RotationAngle -15.
                        var r = vis.WorkingValue.Clone() as ROIRectangle;
                        r.RotationAngle = -_TransrotValue.ActualValue.dtheta;
                        vis.WorkingValue = r;
                    }
                }

                // Example: dx 10, dy -4, dtheta 30 about (100, 50) shifts the grid by (10, -4) and
                // then turns it 30 degrees around (100, 50).
                _DeviceRotateTransform.Angle = _TransrotValue.ActualValue.dtheta;
				_DeviceRotateTransform.CenterX = _TransrotValue.ActualValue.rotX;
				_DeviceRotateTransform.CenterY = _TransrotValue.ActualValue.rotY;

				_DeviceTranslateTransform.X = _TransrotValue.ActualValue.dx;
				_DeviceTranslateTransform.Y = _TransrotValue.ActualValue.dy;

				foreach (var element in _ROIVisualElements)
				{
                    // Every element gets the raw dtheta after the grid transforms are updated.
                    element.CounterRotate(_TransrotValue.ActualValue.dtheta);
                }
			}
		}

		#endregion

		#region Method: AddROIVisualElement

		public void AddROIVisualElement(IROIVisualElement visualElement)
		{
            if (visualElement == null)
            {
                throw new ArgumentNullException("visualElement");
            }

            // Added both to the list, for dtheta and visibility updates, and to the grid, so the
            // element is drawn under the grid's transform.
            _ROIVisualElements.Add(visualElement);
            _MainGrid.Children.Add(visualElement.UIElement);
        }

		#endregion

		#region Method: RemoveROIVisualElement

		public void RemoveROIVisualElement(IROIVisualElement visualElement)
		{
            if (visualElement == null)
            {
                throw new ArgumentNullException("visualElement");
            }

            _MainGrid.Children.Remove(visualElement.UIElement);
            _ROIVisualElements.Remove(visualElement);
        }

		#endregion

        /// <summary>
        /// Checks it shapesspecific to ROI are selected, This is a stub, it is un implemented
        /// </summary>
        #region Property: IsToolSelected

        public bool IsToolSelected { get { return true; } }

		#endregion

		#region Property: GlobalVisibility

		/// <summary>
		/// Write-only and not stored, so elements added later do not receive the last value.
		/// </summary>
		public GlobalVisibilityType GlobalVisibility
		{
			set
			{
				foreach (var element in _ROIVisualElements)
				{
					element.GlobalVisibility = value;
				}
			}
		}

        #endregion
    }

	#endregion
}
