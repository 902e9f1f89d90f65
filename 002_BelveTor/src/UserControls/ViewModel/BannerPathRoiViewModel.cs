/*
 * Edits a straight-line path region of interest held in a PathROIValue, exposing its start point,
 * end point and width as bindable properties. Each coordinate or width setter runs the new value
 * through the ROIPathRules taken from that value, writes the result into PendingLine, raises
 * change notification and pushes to the server through the base class. Spin commands step
 * coordinates by one and width by the rules' modulus, always through those same setters so the
 * same validation applies. The backing fields are seeded from the actual line at construction and
 * reloaded from the pending line whenever the value reports a PendingLine change.
 */
using System;
using System.Collections.Generic;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using System.Windows.Input;
using BelveTor.Model.Common;
using Microsoft.Windows.Controls;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerPathRoiViewModel : BelveTor.ViewModel.Parameters.ToolParameterViewModel
    {
        PathROIValue roiValue { get; set; }
        ROIPathRules pathRules { get; set; }
        public BannerPathRoiViewModel(PathROIValue dataValue)
            : base(dataValue)
        {
            this.roiValue = dataValue;
            this.pathRules = roiValue.PathRules;
            // types is the rules' allowed list, used both as RoiTypes and to turn an ROI type into
            // SelectedIndex.
            types = pathRules.AllowedPaths;
            this.LostFocusCommand = new DelegateCommand(param =>
            {
                PushValueToServer();
            });

            // Each coordinate spin command passes a property name so the single OnSpin handler can
            // pick which setter to step.
            spinCommandEndX = new DelegateCommand<SpinEventArgs>((param) => OnSpin(param, "EndX"));
            spinCommandEndY = new DelegateCommand<SpinEventArgs>((param) => OnSpin(param, "EndY"));
            spinCommandStartX = new DelegateCommand<SpinEventArgs>((param) => OnSpin(param, "StartX"));
            spinCommandStartY = new DelegateCommand<SpinEventArgs>((param) => OnSpin(param, "StartY"));
            // Seeds the backing fields from the actual line before subscribing, so the fields show
            // pending values only after a later PendingLine notification.
            OnActualValueChange();
            // OnPendingValueChange writes the backing fields directly and raises nothing, so every
            // bound property is notified here afterwards.
            roiValue.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "PendingLine")
                    {
                        OnPendingValueChange();
                        NotifyPropertyChanged("SelectedIndex");
                        NotifyPropertyChanged("StartX");
                        NotifyPropertyChanged("StartY");
                        NotifyPropertyChanged("EndX");
                        NotifyPropertyChanged("EndY");
                        NotifyPropertyChanged("Width");
                    }
                };
        }
        void OnActualValueChange()
        {

            // List.IndexOf gives -1 when the actual type is not among the allowed paths, leaving
            // no item selected.
            selectedindex = types.IndexOf(roiValue.ActualROIType);
            // Only STRAIGHTLINE copies coordinates and width; any other type leaves the previous
            // field values in place.
            switch (roiValue.ActualROIType)
            {
                case ROIPathType.STRAIGHTLINE:
                    startX = roiValue.ActualLine.Start.X;
                    startY = roiValue.ActualLine.Start.Y;
                    endX = roiValue.ActualLine.End.X;
                    endY = roiValue.ActualLine.End.Y;
                    width = roiValue.ActualLine.Width;
                    break;
                default:
                    break;
            }
        }
        void OnPendingValueChange()
        {

            // Same as OnActualValueChange but reads the pending type and line, so the fields show
            // edits not yet applied.
            selectedindex = types.IndexOf(roiValue.PendingROIType);
            switch (roiValue.PendingROIType)
            {
                case ROIPathType.STRAIGHTLINE:
                    startX = roiValue.PendingLine.Start.X;
                    startY = roiValue.PendingLine.Start.Y;
                    endX = roiValue.PendingLine.End.X;
                    endY = roiValue.PendingLine.End.Y;
                    width = roiValue.PendingLine.Width;
                    break;
                default:
                    break;
            }
        }

        public ICommand LostFocusCommand { get; private set; }
        #region properties
        public List<ROIPathType> RoiTypes { get { return types; } }
        List<ROIPathType> types;
        public override string Summary
        {
            // Reports the pending type name, so the summary follows edits before they reach the
            // actual value.
            get { return roiValue.PendingROIType.ToString(); }

        }
        int selectedindex;
        public int SelectedIndex
        {
            get { return selectedindex; }
            set
            {
                if (selectedindex == value) return;
                selectedindex = value;
            }
        }

        #region point stuff
        double startX;
        public double StartX
        {
            get { return startX; }
            set
            {



                // The field is updated before validation so ValidatePointXorY sees the new start
                // point; the last argument 1 marks X as the coordinate under edit, the end point
                // is passed as the other end, and only the validated X is kept.
                if (this.startX == value) return;
                this.startX = value;
                XYPoint p = pathRules.ValidatePointXorY(new XYPoint(startX, startY), new XYPoint(endX, endY), 1);
                this.startX = p.X;
                roiValue.PendingLine.Start.X = startX;
                NotifyPropertyChanged("StartX");
                PushValueToServer();
            }
        }

        double startY;
        public double StartY
        {
            get { return startY; }
            set
            {

                if (this.startY == value) return;
                this.startY = value;
                // Same as StartX, with 0 selecting Y, so only the validated Y replaces the typed
                // value.
                XYPoint p = pathRules.ValidatePointXorY(new XYPoint(startX, startY), new XYPoint(endX, endY), 0);
                this.startY = p.Y;
                roiValue.PendingLine.Start.Y = startY;
                NotifyPropertyChanged("StartY");
                PushValueToServer();
            }
        }

        double endX;
        public double EndX
        {
            get { return endX; }
            set
            {

                if (this.endX == value) return;
                this.endX = value;
                // For end-point setters the argument order is swapped: the point being edited
                // comes first, the start point second.
                XYPoint p = pathRules.ValidatePointXorY(new XYPoint(endX, endY), new XYPoint(startX, startY), 1);
                this.endX = p.X;
                roiValue.PendingLine.End.X = endX;
                NotifyPropertyChanged("EndX");
                PushValueToServer();
            }
        }

        double endY;
        public double EndY
        {
            get { return endY; }
            set
            {
                if (this.endY == value) return;
                this.endY = value;
                XYPoint p = pathRules.ValidatePointXorY(new XYPoint(endX, endY), new XYPoint(startX, startY), 0);
                this.endY = p.Y;
                roiValue.PendingLine.End.Y = endY;
                NotifyPropertyChanged("EndY");
                PushValueToServer();
            }
        }
        uint width;
        
        public uint Width
        {
            get { return width; }
            set
            {
                // The equality check uses the raw value before ValidateWidth can change it, so a
                // value that validates to the current width still writes, notifies and pushes.
                if (width == value) return;
                this.width = pathRules.ValidateWidth(value);
                roiValue.PendingLine.Width = width;
                NotifyPropertyChanged("Width");
                // Raises the path change on the value before the hold check, so views redraw even
                // while the server push is held back.
                roiValue.FirePropertyChangedPath();
                // Only the Width setter checks HoldChanges; the coordinate setters push at once.
                if (HoldChanges) { _HoldChangesPending = true; return; }
                PushValueToServer();
            }
        }
        
        public PathROIValue roiParameter
        {
            get
            {
                return roiValue;
            }
        }
        #region spincontrols
        ICommand spinCommandEndX;
        public ICommand SpinCommandEndX
        {
            get
            {
                return spinCommandEndX;
            }
        }
        ICommand spinCommandEndY;
        public ICommand SpinCommandEndY
        {
            get
            {
                return spinCommandEndY;
            }
        }
        ICommand spinCommandStartX;
        public ICommand SpinCommandStartX
        {
            get
            {
                return spinCommandStartX;
            }
        }
        ICommand spinCommandStartY;
        public ICommand SpinCommandStartY
        {
            get
            {
                return spinCommandStartY;
            }
        }
        private void OnSpin(Microsoft.Windows.Controls.SpinEventArgs e, string param)
        {
            if (e.Direction == SpinDirection.Decrease)
            {
                switch (param)
                {
                    case "EndX":
                        // ++ and -- go through the property setters, so each step of 1 is
                        // validated, written to PendingLine and pushed.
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
                    default:
                        break;
                }
            }
            else
            {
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
                    default:
                        break;
                }
            }
        }
        /// steps the width by the path rules' width modulus
        public DelegateCommand<SpinEventArgs> SpinCommand { get { return new DelegateCommand<SpinEventArgs>(param => OnSpin(param)); } }


        private void OnSpin(Microsoft.Windows.Controls.SpinEventArgs e)
        {

            if (e.Direction == SpinDirection.Decrease)
            {
                // width is a uint, so subtracting the modulus from a smaller width would wrap, for
                // example 3 - 4 becomes 4294967295; the step is skipped instead.
                if (width < pathRules.WidthModulus)
                    return;
                // The result is validated here and again inside the Width setter.
                Width = pathRules.ValidateWidth(width - pathRules.WidthModulus);
            }
            else
                Width = pathRules.ValidateWidth(width + pathRules.WidthModulus);
        }
        #endregion
        #endregion
        #endregion


        /// <summary>
        /// if true, width changes are kept back instead of being pushed to the server;
        /// when set back to false, any pending change is pushed
        /// </summary>

        bool _HoldChangesPending;


        bool _HoldChanges;

        public bool HoldChanges
        {
            get { return _HoldChanges; }
            set
            {
                // Pushes only when Set returns true, a width change was held, and the hold is
                // being released; the pending flag is then cleared so a later release does not
                // push again.
                if (
                        Set(() => HoldChanges, ref _HoldChanges, value)
                     && _HoldChangesPending
                     && !value
                   )
                {
                    PushValueToServer();
                    _HoldChangesPending = false;
                }
            }
        }
    }
}
