/*
 * Edits the arc-shaped region of interest of a PathROIValue. At construction it copies the actual
 * arc into local fields, and it reloads them from the pending arc whenever the value raises a
 * "PendingArc" change. Each setter (Width, CenterX, CenterY, Radius) writes its candidate into the
 * pending arc and has ROIPathRules validate it. It then stores the accepted value locally, raises
 * change events, and pushes to the server unless HoldChanges defers the push. The spin commands
 * step each field by one through those same setters.
 */
using System;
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
	public class BannerPathArcRoiViewModel : ToolParameterViewModel
	{
		/// <summary>
		/// The parameter being edited: every setter writes into its PendingArc, and its
		/// PropertyChanged event drives the refreshes.
		/// </summary>
		PathROIValue roiValue;
		ROIPathRules pathRules;
		List<ROIShapeType> types;

		/// <summary>
		/// Position of the current shape type in the allowed path list; IndexOf gives -1 when that
		/// type is not in the list.
		/// </summary>
		private int selectedindex;
		/// <summary>
		/// Set when an edit arrives while HoldChanges is true, so one push is still owed when the
		/// hold is released.
		/// </summary>
		private bool _HoldChangesPending;
		private bool _HoldChanges;


		/// <summary>
		/// Local copies bound to the view; they change only when the shape type is Arc, and the
		/// reload methods write them without raising events.
		/// </summary>
		private uint width;
		private double centerX;
		private double centerY;
		private double radius;

		/// <summary>
		/// Leaves roiValue, pathRules and every command null, so the setters and spin commands need
		/// the other constructor.
		/// </summary>
		public BannerPathArcRoiViewModel() { }

		public BannerPathArcRoiViewModel(PathROIValue dataValue)
			: base(dataValue)
		{
			roiValue = dataValue;
			if (roiValue.CalibrationSettings != null)
			{
				this.transformSettings = roiValue.CalibrationSettings;
			}
			pathRules = roiValue.PathRules;
			types = pathRules.AllowedPaths;
			// Losing focus pushes at once, whether or not HoldChanges is set.
			LostFocusCommand = new DelegateCommand(param => PushValueToServer());

			SpinCommandWidth = new DelegateCommand<SpinEventArgs>(param => OnSpinChangedWidth(param));
			SpinCommandCenterX = new DelegateCommand<SpinEventArgs>
						(param =>
							{
								CenterX = (param.Direction == SpinDirection.Increase) ? CenterX + 1 : CenterX - 1;
							});


			SpinCommandCenterY = new DelegateCommand<SpinEventArgs>
						(param =>
							{
								CenterY = (param.Direction == SpinDirection.Increase) ? CenterY + 1 : CenterY - 1;
							});

			SpinCommandRadius = new DelegateCommand<SpinEventArgs>
						(param =>
							{
								Radius = (param.Direction == SpinDirection.Increase) ? Radius + 1 : Radius - 1;
							});

			// Seeds the fields from the actual arc before subscribing; no notifications or pushes
			// happen here.
			OnActualValueChange();
			roiValue.PropertyChanged += (s, e) =>
			{
				// Only pending-arc changes matter; since the reload writes fields directly, every
				// bound property is re-announced afterwards.
				if (e.PropertyName != "PendingArc")
					return;
				OnPendingValueChange();
				NotifyPropertyChanged("SelectedIndex");
				NotifyPropertyChanged("CenterX");
				NotifyPropertyChanged("CenterY");
				NotifyPropertyChanged("Radius");
				NotifyPropertyChanged("Width");
			};
		}
		private void OnActualValueChange()
		{
			// The index is updated before the Arc check, so it follows the type even when the
			// shape is not an arc.
			selectedindex = types.IndexOf(roiValue.ActualROIType);
			if (roiValue.ActualROIType != ROIShapeType.Arc)
				return;
			width = roiValue.ActualArc.Width;
			centerX = roiValue.ActualArc.Center.X;
			centerY = roiValue.ActualArc.Center.Y;
			radius = roiValue.ActualArc.Radius;
		}
		private void OnPendingValueChange()
		{
			selectedindex = types.IndexOf(roiValue.PendingROIType);
			if (roiValue.PendingROIType != ROIShapeType.Arc)
				return;
			width = roiValue.PendingArc.Width;
			centerX = roiValue.PendingArc.Center.X;
			centerY = roiValue.PendingArc.Center.Y;
			radius = roiValue.PendingArc.Radius;

		}
		/// <summary>
		/// Width is a uint, so decreasing from 0 wraps to uint.MaxValue before ValidateArcROI sees
		/// it.
		/// </summary>
		private void OnSpinChangedWidth(SpinEventArgs e)
		{
			switch (e.Direction)
			{
				case SpinDirection.Increase:
					Width++;
					break;
				case SpinDirection.Decrease:
					Width--;
					break;
			}
		}
		/// <summary>
		/// Either pushes now or records that a push is owed for when HoldChanges goes false.
		/// </summary>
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

		public ICommand LostFocusCommand { get; private set; }

		public ICommand SpinCommandWidth { get; private set; }
		public ICommand SpinCommandCenterX { get; private set; }
		public ICommand SpinCommandCenterY { get; private set; }
		public ICommand SpinCommandRadius { get; private set; }



		public PathROIValue roiParameter => roiValue;
		public List<ROIShapeType> RoiTypes => types;

		public ROIShapeType ROIType => roiValue.PendingROIType;

		public override string Summary => LanguageConverter.ConvertTextKey(TextKey.Annulus_Arc);

		public int SelectedIndex
		{
			get { return selectedindex; }
			set
			{
				// Only stores the index: no notification is raised and the ROI type is not
				// changed.
				if (selectedindex == value) return;
				selectedindex = value;
			}
		}

		public uint Width
		{
			get { return width; }
			set
			{
				if (width == value) return;
				// ValidateArcROI may adjust param by ref; the accepted width is then copied back
				// into PendingArc explicitly.
				var param = roiValue.PendingArc;
				param.Width = value;
				pathRules.ValidateArcROI(ref param, true);
				width = param.Width;
				roiValue.PendingArc.Width = width;
				this.NotifyPropertyChanged(() => this.Width);
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public double CenterX
		{
			get { return centerX; }
			set
			{
				if (centerX == value) return;
				var param = roiValue.PendingArc;
				param.Center.X = value;
				pathRules.ValidateArcROI(ref param, true);
				centerX = param.Center.X;
				roiValue.PendingArc.Center.X = centerX;
				this.NotifyPropertyChanged(() => this.CenterX);
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public double CenterY
		{
			get { return centerY; }
			set
			{
				if (centerY == value) return;
				var param = roiValue.PendingArc;
				param.Center.Y = value;
				pathRules.ValidateArcROI(ref param, true);
				centerY = param.Center.Y;
				roiValue.PendingArc.Center.Y = centerY;
				this.NotifyPropertyChanged(() => this.CenterY);
				roiValue.FirePropertyChangedPath();
				TryPushValueToServer();
			}
		}

		public double Radius
		{
			get { return radius; }
			set
			{

				if (radius == value) return;

				// Works on a clone so that ValidateArcROIRadius can compare the proposal with the
				// unchanged pending arc.
				var param = roiValue.PendingArc.Clone() as ROIArc;

				// Width moves against the radius change: radius 50 and width 20, set to 52, gives
				// dn 2 and a proposed width of 18.
				var dn = value - radius;
				param.Width = (uint)(width - dn);
				param.Radius = value;
				pathRules.ValidateArcROIRadius(ref param, roiValue.PendingArc);
				radius = param.Radius;
				// Goes through the Width setter, which validates again, notifies and may push, so
				// one radius edit can push twice.
				Width = param.Width;
				roiValue.PendingArc.Radius = radius;
				roiValue.FirePropertyChangedPath();
				this.NotifyPropertyChanged(() => this.Radius);
				TryPushValueToServer();
			}
		}

		public bool HoldChanges
		{
			get { return _HoldChanges; }
			set
			{
				// Set returns true only on a real change; releasing the hold with a push owed
				// sends it once and clears the flag.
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
