/*
 * Keeps a canvas of CalibrationManualControl children in step, index by index, with the
 * ManualPointList of a CalibrationManualPointListControlVM taken from the DataContext. The view
 * model drives it through four events: one rebuilds the children from the list, one turns dragging
 * on or off, one appends a single new point control, and one marks a point as selected by name.
 * Each child gets its crosshair width, circle thickness and radius from the list view model and a
 * point view model as its DataContext. Dispose detaches from the current view model and from
 * DataContext changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BelveTor.SystemSettings.View;
using BelveTor.SystemSettings.ViewModel;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for CalibrationManualPointListControl.xaml
    /// </summary>
    public partial class CalibrationManualPointListControl : UserControl
    {
        private CalibrationManualPointListControlVM _viewModel;
        public CalibrationManualPointListControlVM ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
            }
        }
        public CalibrationManualPointListControl()
        {
            InitializeComponent();
            this.DataContextChanged += CalibrationManualPointListControl_DataContextChanged;
        }

        /// <summary>
        /// Events are attached whenever a point-list view model arrives and detached from the previous
        /// one when the DataContext changes, so that view model's events stop reaching this control.
        /// </summary>
        void CalibrationManualPointListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = this.DataContext as CalibrationManualPointListControlVM;
            if (dataContext != null)
            {
                if (this.ViewModel != null)
                {
                    this.ViewModel.UpdateViewEvent -= ViewModel_UpdateViewEvent;
                    this.ViewModel.AllowEditEvent -= ViewModel_AllowEditEvent;
                    this.ViewModel.AddPointEvent -= ViewModel_AddPointEvent;
                    this.ViewModel.SelectedManualPtChangedEvent -= ViewModel_SelectedManualPtChangedEvent;
                }
                this.ViewModel = dataContext;
                this.ViewModel.UpdateViewEvent += ViewModel_UpdateViewEvent;
                this.ViewModel.AllowEditEvent += ViewModel_AllowEditEvent;
                this.ViewModel.AddPointEvent += ViewModel_AddPointEvent;
                this.ViewModel.SelectedManualPtChangedEvent += ViewModel_SelectedManualPtChangedEvent;
                // Reconciles the canvas right away so it shows the new view model's points without
                // waiting for its update event.
                UpdateView();
            }
            else if (this.ViewModel != null)
            {
                this.ViewModel.UpdateViewEvent -= ViewModel_UpdateViewEvent;
                this.ViewModel.AllowEditEvent -= ViewModel_AllowEditEvent;
                this.ViewModel.AddPointEvent -= ViewModel_AddPointEvent;
                this.ViewModel.SelectedManualPtChangedEvent -= ViewModel_SelectedManualPtChangedEvent;
                this.ViewModel = dataContext;
            }
        }
             
        /// <summary>
        /// Child i always shows list item i. With 5 points and 3 children, children 3 and 4 are
        /// created and then all 5 refreshed; with 5 points and 7 children, children 6 and 5 are
        /// removed; with equal counts only the refresh runs. A null or empty list leaves the canvas
        /// untouched.
        /// </summary>
        public void CreatePointControls()
        {
            if (this.ViewModel != null)
            {
                var pointVMList = this.ViewModel.ManualPointList;

                int pointVMCount = pointVMList != null ? pointVMList.Count : 0;

                if (pointVMList != null &&
                    pointVMCount > 0)
                {
                    int currentChildrenCount = manualPointCanvas.Children.Count;

                    //Empty Canvas
                    if (currentChildrenCount == 0)
                    {
                        // Returning here skips the refresh because the new controls were just
                        // given their display settings and DataContext.
                        CreatePointControls(pointVMList, pointVMCount, 0);
                        return;
                    }//Insert new PointControl
                    else if(currentChildrenCount < pointVMCount)
                    {
                        //Create the new Controls
                        CreatePointControls(pointVMList, pointVMCount, currentChildrenCount);                        
                    }
                    //Remove Extra PointControl
                    else if (currentChildrenCount - pointVMCount > 0)
                    {
                        // Removing from the end downward keeps the remaining indexes valid while
                        // the collection shrinks.
                        for (int i = currentChildrenCount - 1; i >= pointVMCount; i--)
                        {
                            manualPointCanvas.Children.RemoveAt(i);
                        }
                    }

                    //Update the ViewModels
                    UpdatePointControlVM(pointVMList, pointVMCount, 0);

                }
            }
        }

        /// <summary>
        /// Controls made here have no MouseMove handler, so they cannot be dragged until
        /// AllowEdit(true) runs.
        /// </summary>
        private void CreatePointControls(ObservableCollection<CalibrationRWCPointViewModel> pointVMList, int count, int startIndex)
        {
            for (int i = startIndex; i < count; i++)
            {
                var viewModel = pointVMList[i];

                var manualControl = new CalibrationManualControl();
                manualControl.CrosshairWidth = this.ViewModel.CrosshairWidth;
                manualControl.CircleThickness = this.ViewModel.CircleThickness;
                manualControl.CircleRadius = this.ViewModel.PointPickerCircleRadius;
                manualControl.DataContext = viewModel;

                manualPointCanvas.Children.Add(manualControl);
            }
        }

        /// <summary>
        /// Reapplies the display settings and rebinds each child to the point at its index, then
        /// redraws it through UpdateDataContext.
        /// </summary>
        private void UpdatePointControlVM(ObservableCollection<CalibrationRWCPointViewModel> pointVMList, int count, int startIndex)
        {
            for (int i = startIndex; i < count; i++)
            {
                var viewModel = pointVMList[i];

                var manualControl = manualPointCanvas.Children[i] as CalibrationManualControl;
                manualControl.CrosshairWidth = this.ViewModel.CrosshairWidth;
                manualControl.CircleThickness = this.ViewModel.CircleThickness;
                manualControl.CircleRadius = this.ViewModel.PointPickerCircleRadius;
                manualControl.UpdateDataContext(viewModel);
            }
        }

        /// <summary>
        /// The match is a case-sensitive string comparison on PointName; every matching control is
        /// selected and all others are cleared, so an unknown name clears every selection.
        /// </summary>
        public void SelectAPoint(string pointName)
        {
            //Look for the matching Point
            foreach (var item in manualPointCanvas.Children)
            {
                var mControl = item as CalibrationManualControl;
                

                if (mControl.PointName.Equals(pointName))
                {
                    mControl.IsSelected = true;
                }
                else
                {
                    mControl.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Applies only to children already on the canvas; repeated calls with true are harmless
        /// because SubscribeMouseEvents never attaches a second handler.
        /// </summary>
        public void AllowEdit(bool value)
        {
            if (value)
            {
                foreach (var item in manualPointCanvas.Children)
                {
                    (item as CalibrationManualControl).SubscribeMouseEvents();
                }
            }
            else
            {
                foreach (var item in manualPointCanvas.Children)
                {
                    (item as CalibrationManualControl).UnsubscribeMouseEvents();
                }
            }
        }

        void ViewModel_SelectedManualPtChangedEvent(object sender, string e)
        {
            SelectAPoint(e);
        }

        void ViewModel_AllowEditEvent(object sender, bool e)
        {
            AllowEdit(e);
        }

        void ViewModel_UpdateViewEvent(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            CreatePointControls();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedPointName")
            {
                string selectedPtName = this.ViewModel.SelectedPointName;
                if (!string.IsNullOrEmpty(selectedPtName))
                {
                    SelectAPoint(selectedPtName);
                }
            }
        }

        public void Dispose()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.UpdateViewEvent -= ViewModel_UpdateViewEvent;
                this.ViewModel.AllowEditEvent -= ViewModel_AllowEditEvent;
                this.ViewModel.AddPointEvent -= ViewModel_AddPointEvent;
                this.ViewModel.SelectedManualPtChangedEvent -= ViewModel_SelectedManualPtChangedEvent;
            }
            this.DataContextChanged -= CalibrationManualPointListControl_DataContextChanged;
        }

        /// <summary>
        /// Unlike rebuilt controls, an added point can be dragged and is shown as selected at once;
        /// its name is set here so that SelectAPoint can match it before the binding to PointId
        /// updates.
        /// </summary>
        void ViewModel_AddPointEvent(object sender, CalibrationRWCPointViewModel pointVM)
        {
            var manualControl = new CalibrationManualControl();
            manualControl.CrosshairWidth = this.ViewModel.CrosshairWidth;
            manualControl.CircleThickness = this.ViewModel.CircleThickness;
            manualControl.CircleRadius = this.ViewModel.PointPickerCircleRadius;
            manualControl.DataContext = pointVM;
            manualControl.PointName = pointVM.PointId;

            manualControl.SubscribeMouseEvents();
            manualControl.IsSelected = true;
            manualPointCanvas.Children.Add(manualControl);
        }



    }
}
