/*
 * Keeps a copy of the point grid view model's calibration points for a manual point picker, and
 * passes the grid's selection, add and delete events on to the picker's listeners.
 * CreateManualPointPickerControls must run first: it sets the drawing defaults, moves the event
 * subscriptions from any earlier grid to the new one, and copies the grid's points. A delete
 * rebuilds the whole copy from the grid, while an add appends only the new point. Each path ends
 * by raising an event that the view can react to.
 */
using System;
using System.Collections.ObjectModel;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    public class ManualPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public string Name { get; set; }
    }

    public class CalibrationManualPointListControlVM : ViewModelBase
    {
        private static int DEFAULT_CROSSHAIR_WIDTH = 1;
        private static int DEFAULT_CIRCLE_THICKNESS = 3;
        private static double DEFAULT_RADIUS_PERCENTAGE = 0.02;
        private bool _updateView;

        // UpdateView property is used to allow the control to rebuild point picker
        public event EventHandler UpdateViewEvent;
        private void FireUpdateViewEvent()
        {
            UpdateViewEvent?.Invoke(this, EventArgs.Empty);
        }
        public bool UpdateView
        {
            get { return _updateView; }
            // The setter only stores the flag and raises nothing; UpdateViewEvent comes from
            // CreateManualPointList instead.
            set { _updateView = value; }
        }

        private bool _allowEdit;

        public event EventHandler<bool> AllowEditEvent;

        private void FireAllowEditEvent(bool value)
        {
            AllowEditEvent?.Invoke(this, value);
        }

        public bool AllowEdit
        {
            get { return _allowEdit; }
            set
            {
                _allowEdit = value;
                // The event is raised on every assignment, even when the value does not change.
                FireAllowEditEvent(AllowEdit);
            }
        }

        public event EventHandler<string> SelectedManualPtChangedEvent;
        private void FireSelectedManualPtChangedEvent(string pointName)
        {
            SelectedManualPtChangedEvent?.Invoke(this, pointName);
        }



        public int CircleThickness { get; set; }

        public int CrosshairWidth { get; set; }

        public double SensorFOVMaximumWidth { get; set; }

        public double SensorFOVMaximumHeight { get; set; }

        public double PointPickerCircleRadius { get; set; }

        public ObservableCollection<CalibrationRWCPointViewModel> ManualPointList { get; set; }
        public CalibrationRWCPointGridViewModel PointGridVM { get; set; }

        public CalibrationManualPointListControlVM()
        {
            ManualPointList = new ObservableCollection<CalibrationRWCPointViewModel>();
        }

        public void CreateManualPointPickerControls(CalibrationRWCPointGridViewModel pointGridVM)
        {
            
            CircleThickness = DEFAULT_CIRCLE_THICKNESS;
            CrosshairWidth = DEFAULT_CROSSHAIR_WIDTH;
            // The radius scales with the field-of-view width, for example 0.02 × 1280 = 25.6.
            // SensorFOVMaximumWidth must be set before this call, or the radius comes out as 0.
            PointPickerCircleRadius = DEFAULT_RADIUS_PERCENTAGE * SensorFOVMaximumWidth;
            // Unsubscribing from the previous grid before switching stops a replaced grid from
            // still calling these handlers, and stops a grid passed in again from calling them
            // twice.
            if(PointGridVM!=null)
            { //need to remove reference to pointGridVM
                PointGridVM.SelectedPointChangedEvent -= PointGridVM_SelectedPointChangedEvent;
                PointGridVM.AddPointEvent -= PointGridVM_AddPointEvent;
                PointGridVM.DeletePointEvent -= PointGridVM_DeletePointEvent;
            }
            
            PointGridVM = pointGridVM;
            PointGridVM.SelectedPointChangedEvent += PointGridVM_SelectedPointChangedEvent;
            PointGridVM.AddPointEvent += PointGridVM_AddPointEvent;
            PointGridVM.DeletePointEvent += PointGridVM_DeletePointEvent;

            

            CreateManualPointList();
            
        }

        private void CreateManualPointList()
        {
            ObservableCollection<CalibrationRWCPointViewModel> pointList = PointGridVM.CalibrationPointVMList;
            // An empty grid list leaves the current ManualPointList untouched, but UpdateViewEvent
            // is still raised.
            if (pointList.Count > 0)
            {
                ManualPointList.Clear();
                foreach (CalibrationRWCPointViewModel pointVM in pointList)
                {
                    ManualPointList.Add(pointVM);
                }
            }
          
            FireUpdateViewEvent();
        }

        private void PointGridVM_DeletePointEvent(object sender, EventArgs e)
        {
            // The grid's delete shifts later rows up and reassigns their ids. Copying the grid
            // list again in order keeps this list lined up with it.
            CreateManualPointList();
        }

        private void PointGridVM_SelectedPointChangedEvent(object sender, string e)
        {
            FireSelectedManualPtChangedEvent(e);
        }

        public string SelectedPointName { get; set; } 

        /// <summary>
        /// Detaching here means the grid's events no longer call into this instance. It relies on
        /// PointGridVM having been assigned by CreateManualPointPickerControls.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            PointGridVM.SelectedPointChangedEvent -= PointGridVM_SelectedPointChangedEvent;
            PointGridVM.AddPointEvent -= PointGridVM_AddPointEvent;
            PointGridVM.DeletePointEvent -= PointGridVM_DeletePointEvent;
        }

        public event EventHandler<CalibrationRWCPointViewModel> AddPointEvent;


        private void PointGridVM_AddPointEvent(object sender, CalibrationRWCPointViewModel pointVM)
        {
           
            // Only the new point is appended rather than rebuilding the list. It is then raised
            // again as this class's AddPointEvent with the same point object.
            ManualPointList.Add(pointVM);
            FireAddPointEvent(pointVM);
        }

        private void FireAddPointEvent(CalibrationRWCPointViewModel pointVM)
        {
            AddPointEvent?.Invoke(this, pointVM);

        }
    }
}
