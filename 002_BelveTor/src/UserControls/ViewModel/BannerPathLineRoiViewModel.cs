/*
 * Edits a straight-line region of interest of a PathROIValue, defined by a start point, an end
 * point and a width. The fields are seeded from the actual line when its type is Line and reloaded
 * from the pending line on every "PendingLine" change. Each coordinate setter validates the new
 * value against the opposite endpoint through ValidatePointXorY, writes it into PendingLine,
 * notifies, and pushes to the server unless HoldChanges defers the push. The coordinate spin
 * commands reach the setters through a name string, while SpinCommand steps the width by
 * WidthModulus.
 */
using System.Windows.Input;
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Values;
using BelveTor.Model.Common;
using System.Collections.Generic;
using BelveTor.Model.Dictionary;
using Microsoft.Windows.Controls;
using BelveTor.UserControls.ViewModel;
using BelveTor.Converters;
using BelveTor.Languages;

namespace BelveTor.UserControls.ViewModel
{
	public class BannerPathLineRoiViewModel : ToolParameterViewModel
	{
		PathROIValue roiValue;
		ROIPathRules pathRules;
		List<ROIShapeType> types;

		/// <summary>
		/// Keeps its previous value, 0 at construction, whenever the shape type is not Line.
		/// </summary>
		private int selectedindex;
		private double startX;
		private double startY;
		private double endX;
		private double endY;
		private uint width;
		/// <summary>
		/// Created once in the constructor; each one binds a coordinate name to OnSpin.
		/// </summary>
		private ICommand spinCommandEndX;
		private ICommand spinCommandEndY;
		private ICommand spinCommandStartX;
		private ICommand spinCommandStartY;

		/// <summary>
		/// Set when an edit arrives during HoldChanges, so the push can be sent when the hold ends.
		/// </summary>
		private bool _HoldChangesPending;
		private bool _HoldChanges;

		public BannerPathLineRoiViewModel() { }

		public BannerPathLineRoiViewModel(PathROIValue dataValue)
			: base(dataValue)
		{
			roiValue = dataValue;
			if (roiValue.CalibrationSettings != null)
			{
				this.transformSettings = roiValue.CalibrationSettings;
			}
			pathRules = roiValue.PathRules;
			types = pathRules.AllowedPaths;
			LostFocusCommand = new DelegateCommand(param => PushValueToServer());
			// These strings must match the case labels in OnSpin exactly; a name that matches no
			// label does nothing.
			spinCommandEndX = new DelegateCommand<SpinEventArgs>(param => OnSpin(param,"EndX"));
			spinCommandEndY = new DelegateCommand<SpinEventArgs>(param => OnSpin(param, "EndY"));
			spinCommandStartX = new DelegateCommand<SpinEventArgs>(param => OnSpin(param,"StartX"));
			spinCommandStartY = new DelegateCommand<SpinEventArgs>(param => OnSpin(param, "StartY"));

			// Reads the actual line before subscribing; the fields are written without
			// notifications or pushes.
			OnActualValueChange();

			roiValue.PropertyChanged += (s, e) =>
			{
				// Ignores every property except the pending line, then re-announces each bound
				// property because the fields were set directly.
				if (e.PropertyName != "PendingLine")
					return;
				OnPendingValueChange();
				NotifyPropertyChanged("SelectedIndex");
				NotifyPropertyChanged("StartX");
				NotifyPropertyChanged("StartY");
				NotifyPropertyChanged("EndX");
				NotifyPropertyChanged("EndY");
				NotifyPropertyChanged("Width");
			};
		}

		private void OnActualValueChange()
		{
			// Returns before touching the index, unlike the arc view model, so a non-line type
			// leaves all fields unchanged.
			if (roiValue.ActualROIType != ROIShapeType.Line)
				return;
			selectedindex = types.IndexOf(roiValue.ActualROIType);
			startX = roiValue.ActualLine.Start.X;
			startY = roiValue.ActualLine.Start.Y;
			endX = roiValue.ActualLine.End.X;
			endY = roiValue.ActualLine.End.Y;
			width = roiValue.ActualLine.Width;
		}
		private void OnPendingValueChange()
		{
			if (roiValue.PendingROIType != ROIShapeType.Line)
				return;
			selectedindex = types.IndexOf(roiValue.PendingROIType);
			startX = roiValue.PendingLine.Start.X;
			startY = roiValue.PendingLine.Start.Y;
			endX = roiValue.PendingLine.End.X;
			endY = roiValue.PendingLine.End.Y;
			width = roiValue.PendingLine.Width;

		}

		public ICommand LostFocusCommand { get; private set; }
		public PathROIValue roiParameter => roiValue;
		public List<ROIShapeType> RoiTypes => types;

		public ROIShapeType ROIType => roiValue.PendingROIType;

		public override string Summary => LanguageConverter.ConvertTextKey(TextKey.Line_KeywordText);

		public int SelectedIndex
		{
			get { return selectedindex; }
			set
			{
				// Stores the index only; no notification and no change to the ROI type.
				if (selectedindex == value) return;
				selectedindex = value;
			}
		}

		public double StartX
		{
			get { return startX; }
			set
			{
				if (startX == value) return;
				// The raw value is stored first so the point passed to validation carries it; X
				// setters pass 1 and keep .X, Y setters pass 0 and keep .Y.
				startX = value;
				XYPoint val = pathRules.ValidatePointXorY(new XYPoint(startX, startY), new XYPoint(endX, endY),1);
				startX = val.X;
				roiValue.PendingLine.Start.X = startX;
				NotifyPropertyChanged("StartX");
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public double StartY
		{
			get { return startY; }
			set
			{
				if (startY == value) return;
				startY = value;
				XYPoint val = pathRules.ValidatePointXorY(new XYPoint(startX, startY), new XYPoint(endX, endY), 0);
				startY = val.Y;
				roiValue.PendingLine.Start.Y = startY;
				NotifyPropertyChanged("StartY");
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public double EndX
		{
			get { return endX; }
			set
			{
				if (endX == value) return;
				endX = value;
				// For end-point edits the roles swap: the edited end goes first and the start
				// serves as the reference point.
				XYPoint val = pathRules.ValidatePointXorY(new XYPoint(endX, endY), new XYPoint(startX, startY), 1);
				endX = val.X;
				roiValue.PendingLine.End.X = endX;
				NotifyPropertyChanged("EndX");
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public double EndY
		{
			get { return endY; }
			set
			{
				if (endY == value) return;
				endY = value;
				XYPoint val = pathRules.ValidatePointXorY(new XYPoint(endX, endY), new XYPoint(startX, startY), 0);
				endY = val.Y;
				roiValue.PendingLine.End.Y = endY;
				NotifyPropertyChanged("EndY");
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public uint Width
		{
			get { return width; }
			set
			{
				if (width == value) return;
				// The check above compares the unvalidated value, so a value that validates back
				// to the current width still notifies and pushes.
				width = pathRules.ValidateWidth(value);
				roiValue.PendingLine.Width = width;
				NotifyPropertyChanged("Width");
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public ICommand SpinCommandEndX
		{
			get { return spinCommandEndX; }
		}
		public ICommand SpinCommandEndY
		{
			get { return spinCommandEndY; }
		}

		public ICommand SpinCommandStartX
		{
			get { return spinCommandStartX; }
		}
		public ICommand SpinCommandStartY
		{
			get { return spinCommandStartY; }
		}

		/// <summary>
		/// Builds a new command on every read; this is the one that steps Width rather than a
		/// coordinate.
		/// </summary>
		public DelegateCommand<SpinEventArgs> SpinCommand
		{
			get { return new DelegateCommand<SpinEventArgs>(param => OnSpin(param)); }
		}

		/// <summary>
		/// Every step goes through a public setter, so each one-unit spin validates, notifies and
		/// may push once.
		/// </summary>
		void OnSpin(SpinEventArgs e, string param)
		{
			switch (e.Direction)
			{
				case SpinDirection.Decrease:
					switch (param)
					{
						case "EndX":
							EndX--;
							break;
						case "EndY":
							EndY--;
							break;
						case "StartX":
							StartX--;
							break;
						case "StartY":
							StartY--;
							break;
					}
					break;
				case SpinDirection.Increase:
					switch (param)
					{
						case "EndX":
							EndX++;
							break;
						case "EndY":
							EndY++;
							break;
						case "StartX":
							StartX++;
							break;
						case "StartY":
							StartY++;
							break;
					}
					break;
			}

		}
		void OnSpin(SpinEventArgs e)
		{
			switch (e.Direction)
			{
				case SpinDirection.Increase:
					// The sum is validated here and again in the Width setter.
					Width = pathRules.ValidateWidth(width + pathRules.WidthModulus);
					break;
				case SpinDirection.Decrease:
					// Keeps the uint from wrapping: with width 2 and modulus 4 the decrease is
					// ignored.
					if (width < pathRules.WidthModulus)
						return;
					Width = pathRules.ValidateWidth(width - pathRules.WidthModulus);
					break;
			}
		}

		private void TryPushValueToServer()
		{
			if (HoldChanges)
			{
				_HoldChangesPending = true;
			}
			else
			{
				PushValueToServer();
			}
		}

		public bool HoldChanges
		{
			get { return _HoldChanges; }
			set
			{
				if (this.Set(() => this.HoldChanges, ref _HoldChanges, value))
				{
					//Push pending changes to the server
					if (_HoldChangesPending && !value)
					{
						PushValueToServer();
						_HoldChangesPending = false;
					}
				}
			}
		}


	}
}
