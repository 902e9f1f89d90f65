using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using BelveTor.ViewModel;
using BelveTor.Model.Common;
using BelveTor.Languages;
using System.Windows.Controls;
using BelveTor.Services;
using BelveTor.Converters;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// Backs the calibration point grid. The user keeps between MIN_NUMBER_OF_POINTS and
    /// MAX_NUMBER_OF_POINTS points, and MoreThanMinLimit and MoreThanMaxLimit drive whether delete
    /// and add are enabled.
    /// </summary>
    public class CalibrationRWCPointGridViewModel : ViewModelBase
    {
        public delegate void ScrollIntoViewDelegateSignature(CalibrationRWCPointViewModel objEvent);

        private ObservableCollection<CalibrationRWCPointViewModel> _calibrationPointVMList = new ObservableCollection<CalibrationRWCPointViewModel>();

        private const int MIN_NUMBER_OF_POINTS = 4;
        private const int MAX_NUMBER_OF_POINTS = 20;

        // AllowUserToChangeRealWorldPoints is flag for enabling add/delete functionality
        private bool _allowUserToChangeRealWorldPoints;
        private UnitsUnit _selectedUnitType;
        private bool _moreThanMinLimit;
        private bool _moreThanMaxLimit;
        private string _calibrationName;
        private int _calibrationSlot;
        private ISensorController _sensorController;
        
        private CalibrationRWCPointViewModel _selectedPoint;



        /// <summary>
        /// ScrollIntoView is a delegate method that is used to bring the selected row into the view when added/deleted
        /// </summary>
        public ScrollIntoViewDelegateSignature ScrollIntoView { get; set; }

        //Image Points
        public List<Byte> ImagePoints { get; set; }

        public List<Byte> RWCPoints { get; set; } //Real World Coordinates

        //Width and Height as configured in sensor settings
        public double SensorFOVMaximumWidth { get; set; }
        public double SensorFOVMaximumHeight { get; set; }

        /// <summary>
        /// CalibrationPointVMList is observable list holding CalibrationPointViewModels
        /// </summary>
        public ObservableCollection<CalibrationRWCPointViewModel> CalibrationPointVMList
        {
            get
            {
                return _calibrationPointVMList;
            }
            set
            {
                Set(() => CalibrationPointVMList, ref _calibrationPointVMList, value);
            }
        }

        /// <summary>
        /// GetCalibrationUserInput helps in creating CalibrationUserInput properties
        /// based on the list of points filled out by the user
        /// </summary>
        /// <returns>list of bytes that contains information about the calibration operation</returns>
        public List<byte> GetCalibrationUserInput()
        {                     
            // Points are written in list order, so the grid order is the order the calibration
            // receives. SelectedUnitType must be set, or reading Type fails.
            CalibrationUserInput cui = new CalibrationUserInput();

            cui.SetSpatialUnits(SelectedUnitType.Type);

            cui.SetFitType(CalibrationUserInput.CalibrationFitType.TrianglePlane);


            foreach (CalibrationRWCPointViewModel crwcp in _calibrationPointVMList)
            {
                cui.AddUserPoint(crwcp.RealWorldPoint.X, crwcp.RealWorldPoint.Y, crwcp.ImagePointPixelX, crwcp.ImagePointPixelY);
            }            

            return cui.GetBytes();
        }

        /// <summary>
        /// AllowUserToChangeRealWorldPoints is a boolean property that
        /// enables the user add/delete RWC points
        /// </summary>
        public bool AllowUserToChangeRealWorldPoints
        {
            get { return _allowUserToChangeRealWorldPoints; }
            set {
                Set(() => AllowUserToChangeRealWorldPoints, ref _allowUserToChangeRealWorldPoints, value);
                // Switching edit mode clears the shown errors of every point, because ResetErrors
                // acts only while editing is allowed.
                ResetErrors();
                NotifyPropertyChanged(() => AllowAdding);
                NotifyPropertyChanged(() => AllowDeleting);
            }
        }

        /// <summary>
        /// SelectedUnitType is set in the CalibrationSettingsView
        /// </summary>
        public UnitsUnit SelectedUnitType
        {
            get { return _selectedUnitType; }
            set {
                // A null unit is ignored, so the previous unit stays selected.
                if (value != null)
                {
                    Set(() => SelectedUnitType, ref _selectedUnitType, value);
                    NotifyPropertyChanged(() => UnitString);
                }
            }
        }

        /// <summary>
        /// UnitTextKey is the key of unit type. Languages is based on keys
        /// </summary>
        public TextKey UnitTextKey
        {
            get
            {
                if (SelectedUnitType == null)
                {
                    // With no unit chosen yet, the label falls back to millimetres, as does any
                    // unit type not listed below.
                    return TextKey.generic_mm; //default is set to mm
                }

                switch (SelectedUnitType.Type)
                {
                    case UnitsType.Millimeters:
                        return TextKey.generic_mm;
                    case UnitsType.Inches:
                        return TextKey.generic_in;
                    case UnitsType.Feet:
                        return TextKey.generic_ft;
                    case UnitsType.Yards:
                        return TextKey.generic_yd;
                    case UnitsType.Meters:
                        return TextKey.generic_m;
                    case UnitsType.Centimeters:
                        return TextKey.generic_cm;
                    case UnitsType.Micrometers:
                        return TextKey.generic_micro_m;
                    case UnitsType.Mile:
                        return TextKey.generic_mi;
                    case UnitsType.Nanometer:
                        return TextKey.generic_nm;
                    default: return TextKey.generic_mm;
                }
            }
        }

        /// <summary>
        /// UnitString is string of unit type in brackets
        /// </summary>
        public string UnitString
        {
            get
            {
                // The result is the translated unit name in parentheses, for example "(mm)" for
                // millimetres.
                return string.Format("({0})", LanguageConverter.ConvertTextKey(UnitTextKey));
            }
        }

        /// <summary>
        /// MoreThanMinLimit is set to true if the list contains more than min number of points
        /// </summary>
        public bool MoreThanMinLimit
        {
            get { return _moreThanMinLimit; }
            set {
                Set(() => MoreThanMinLimit, ref _moreThanMinLimit, value);
                NotifyPropertyChanged(() => AllowDeleting);
                // At or below the minimum, every point's error is marked not relevant; above it,
                // all are marked relevant again.
                SetErrorRelevance(_moreThanMinLimit);
            }
        }

        /// <summary>
        /// MoreThanMaxLimit is set to true if the list contains more than max number of points
        /// </summary>
        public bool MoreThanMaxLimit
        {
            get { return _moreThanMaxLimit; }
            set {
                Set(() => MoreThanMaxLimit, ref _moreThanMaxLimit, value);
                NotifyPropertyChanged(() => AllowAdding);
            }
        }

        /// <summary>
        /// AddCalibrationPointCommand adds a new calibration point
        /// </summary>
        public DelegateCommand AddCalibrationPointCommand { get; private set; }

        /// <summary>
        /// AllowAdding is a helper method that knows if the add button should be
        /// enabled or disabled
        /// </summary>
        public bool AllowAdding
        {
            get
            {
                if (AllowUserToChangeRealWorldPoints == true &&
                   MoreThanMaxLimit == false)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// AllowDeleting is a helper method that knows if the delete button should be
        /// enabled or disabled
        /// </summary>
        public bool AllowDeleting
        {
            get
            {
                if (AllowUserToChangeRealWorldPoints == true &&
                   MoreThanMinLimit == true)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// OnAdd action is for adding a a new calibration point
        /// </summary>
        private void OnAdd()
        {
            // update mode-specific properties
            MoreThanMinLimit = true;

            // CreatePointData is added after increment to make sure ids
            // are as expected
            int currentPointCount = CalibrationPointVMList.Count;

            // The list must hold at least one point here. With four to twenty points kept, the
            // last point is always present.
            CalibrationRWCPointViewModel selectedPty = CalibrationPointVMList[currentPointCount - 1]; // new point copies the calibration state of the last point
            
           

            // This reads PointList.CalibrationPoints at the new index, so PointList must already
            // hold an entry there. ResetPointData then overwrites the copied coordinates.
            AddPointVM(this.PointList, currentPointCount, selectedPty.CalibrationState);
            
            CalibrationRWCPointViewModel newPointVM = CalibrationPointVMList[currentPointCount];
            ResetPointData(newPointVM);
            // Listeners receive the point after it is reset, so the picker shows the reset values,
            // not the copied ones.
            FireAddPointEvent(newPointVM);
            SelectedPoint = newPointVM;
            


            // Reaching exactly MAX_NUMBER_OF_POINTS disables adding. The add command does no check
            // of its own and relies on AllowAdding binding.
            if (CalibrationPointVMList.Count == MAX_NUMBER_OF_POINTS)
            {
                MoreThanMaxLimit = true;
            }
        }

        public event EventHandler<CalibrationRWCPointViewModel> AddPointEvent;
        private void FireAddPointEvent(CalibrationRWCPointViewModel pointVM)
        {
            AddPointEvent?.Invoke(this, pointVM);
        }
        


        /// <summary>
        /// DeleteCalibrationPointCommand deletes a calibration point
        /// </summary>
        public DelegateCommand<DataGridRow> DeleteCalibrationPointCommand { get; private set; }

        /// <summary>
        /// OnDelete action is for deleting a  calibration point
        /// </summary>
        /// <param name="row">
        /// param row is DataGridRow corresponding to the delete button in 
        /// CalibrationSettingsView.xaml file. This enables us to detect which 
        /// row has been activated for deletion.
        /// </param>
        private void OnDelete(DataGridRow row)
        {
            try
            {
                // Each later row shifts up one place and takes the PointId of the row before it,
                // so the ids stay in sequence and only the last id is dropped. For example,
                // deleting B from A,B,C,D leaves A, then C renamed B, then D renamed C.
                int selectedRow = row.GetIndex();
                int noOfPoints = CalibrationPointVMList.Count;
                //list reindexing
                string tempPointId = CalibrationPointVMList[selectedRow].PointId;
                for (int counter = selectedRow; counter < noOfPoints - 1; counter++)
                {
                    //replace data with next row data
                    CalibrationRWCPointViewModel temp = CalibrationPointVMList[counter + 1];
                    string tempId = temp.PointId;
                    temp.PointId = tempPointId;
                    CalibrationPointVMList[counter] = temp;
                    tempPointId = tempId;
                }

                int pointToRemove = noOfPoints - 1;
                // After the shift, the last slot holds a duplicate of the object before it, so
                // removing the last entry finishes the delete.
                CalibrationPointVMList.RemoveAt(pointToRemove);
                FireDeletePointEvent();
                // reset mode-specific properties

                if (CalibrationPointVMList.Count <= MIN_NUMBER_OF_POINTS)
                {
                    MoreThanMinLimit = false;

                }
                else if (CalibrationPointVMList.Count < MAX_NUMBER_OF_POINTS)
                {
                    MoreThanMaxLimit = false;
                }

            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        public event EventHandler DeletePointEvent;

        private void FireDeletePointEvent()
        {
            DeletePointEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// CalibrationName is for the current/active calibration
        /// </summary>
        public string CalibrationName
        {
            get { return _calibrationName; }
            set {
                Set(() => CalibrationName, ref _calibrationName, value);                
            }
        }

        public int CalibrationSlot
        {
            get { return _calibrationSlot; }
            set
            {
                Set(() => CalibrationSlot, ref _calibrationSlot, value);
            }
        }

        public CalibrationRWCPointGridViewModel(ISensorController sensorController)
        {
            _sensorController = sensorController;            
            AddCalibrationPointCommand = new DelegateCommand(OnAdd);

            DeleteCalibrationPointCommand = new DelegateCommand<DataGridRow>(OnDelete);
        }

        public CalibrationPointList PointList { get; set; }
        
        public event EventHandler<string> SelectedPointChangedEvent;
        private void FireSelectedPointChangedEvent(string pointName)
        {
            SelectedPointChangedEvent?.Invoke(this, pointName);

        }
        public CalibrationRWCPointViewModel SelectedPoint
        {
            get { return _selectedPoint; }
            set {
                Set(() => SelectedPoint, ref _selectedPoint, value);
                if(SelectedPoint != null)
                {
                    FireSelectedPointChangedEvent(SelectedPoint.PointId);
                    if (ScrollIntoView != null)
                    {
                        // Scrolling and the change events run only for a non-null selection;
                        // clearing the selection notifies nobody.
                        ScrollIntoView(_selectedPoint); //register scroll to view
                    }                    
                    
                    NotifyPropertyChanged(()=>SelectedPoint);
                }
            }
        }

        private void PointVM_PointRowSelectedEvent(object sender, string e)
        {
            // Only rows from this grid's point view models change the selection; other senders are
            // ignored.
            if (sender is CalibrationRWCPointViewModel)
            {
                SelectedPoint = sender as CalibrationRWCPointViewModel;                
            }

        }

        /// <summary>
        /// InitializeCalibrationPointList is for initializing CalibrationPointViewModels
        /// </summary>
        /// <param name="calibrationPointList">
        /// CalibrationPointList is a list of CalibrationPoints
        /// </param>
        public void InitializeCalibrationPointList(CalibrationPointList calibrationPointList, Model.Common.DeviceStatus.SensorCalibrationState calibrationState )
        {
            PointList = calibrationPointList;
            CalibrationName = PointList.Name;
            CalibrationSlot = (int)calibrationPointList.SlotID;
            uint currentPointCount = (uint)CalibrationPointVMList.Count; // current points in viewmodel
            uint newPointCount = PointList.NumberOfValidPoints;  // incoming message, called progressively

            if (currentPointCount == 0)
            { // creating for the first time            
                // On first creation the new instances already hold the incoming data, so no update
                // pass is needed.
                CreateViewModelInstances(PointList, newPointCount, 0, calibrationState);
            }
            else
            {
                if (currentPointCount < newPointCount)
                {// creating the additional points                            
                    CreateViewModelInstances(PointList, newPointCount, (int)currentPointCount, calibrationState);
                }
                else if (currentPointCount - newPointCount > 0)
                { // remove extra points in viewmodel used when points are decreased                
                    // Remove from the end so the indices still to be visited stay valid.
                    for (int counter = (int)currentPointCount - 1; counter >= newPointCount; counter--)
                    {
                        CalibrationPointVMList.RemoveAt(counter);
                    }
                }
                // update existing viewmodel instances with data from the pointer list message (required param)
                UpdateViewModelInstances(PointList, newPointCount, 0);
            }

            // For example, 5 points enable delete, 20 or more disable add, and 4 or fewer disable
            // delete. In that last case the add flag is cleared.
            if (newPointCount > MIN_NUMBER_OF_POINTS)
            {
                MoreThanMinLimit = true;
                if (newPointCount >= MAX_NUMBER_OF_POINTS) // Use >= because MAX_NUMBER_OF_POINTS is the maximum number of points
                {
                    MoreThanMaxLimit = true;
                }
                else
                {
                    MoreThanMaxLimit = false;
                }
            }
            else
            {
                MoreThanMinLimit = false;
                MoreThanMaxLimit = false;
            }

            // Every point takes the new calibration state, and the view re-reads
            // IsCalibrationActive.
            RefreshDataPoints(calibrationState);
        }

        /// <summary>
        /// CreateViewModelInstances is for instantiating CalibrationPointViewModels
        /// </summary>
        /// <param name="calibrationPointList">contains points in calibration file list</param>
        /// <param name="noOfPoints">number of points in calibration file list</param>
        private void CreateViewModelInstances(CalibrationPointList calibrationPointList, uint noOfPoints, int startIndex, Model.Common.DeviceStatus.SensorCalibrationState calibrationState)
        {
            // The loop creates indices startIndex to noOfPoints - 1, appending each one in order.
            for (int counter = startIndex; counter < noOfPoints; counter++)
            {
                AddPointVM(calibrationPointList, counter, calibrationState);
            }
        }

        /// <summary>
        /// UpdateViewModelInstances is for updating CalibrationPointViewModels
        /// </summary>
        /// <param name="calibrationPointList">contains points in calibration file list</param>
        /// <param name="noOfPoints">number of points in calibration file list</param>
        private void UpdateViewModelInstances(CalibrationPointList calibrationPointList, uint noOfPoints, int startIndex)
        {
            // The list must already hold at least noOfPoints instances; they are addressed by
            // index.
            for (int counter = startIndex; counter < noOfPoints; counter++)
            {
                CalibrationRWCPointViewModel pointVM = CalibrationPointVMList[counter];
                pointVM.SetLimits(SensorFOVMaximumWidth, SensorFOVMaximumHeight);
                pointVM.SensorStatus = calibrationPointList.CalibrationPoints[counter].Status;
                pointVM.RealWorldPoint.X = calibrationPointList.CalibrationPoints[counter].RWCLocationX;
                pointVM.RealWorldPoint.Y = calibrationPointList.CalibrationPoints[counter].RWCLocationY;
                pointVM.ImagePointPixelX = calibrationPointList.CalibrationPoints[counter].PixelLocationX;
                pointVM.ImagePointPixelY = calibrationPointList.CalibrationPoints[counter].PixelLocationY;
                pointVM.ComputedError = calibrationPointList.CalibrationPoints[counter].Computed_Error;                
                pointVM.PointId = calibrationPointList.CalibrationPoints[counter].PointName;
            }
            ResetErrors();
        }

        private void AddPointVM(CalibrationPointList calibrationPointList, int counter, Model.Common.DeviceStatus.SensorCalibrationState calibrationState)
        {
            CalibrationRWCPointViewModel pointVM = new CalibrationRWCPointViewModel();
            // Each row's selection event routes back to SelectedPoint, keeping grid and picker
            // selection in step.
            pointVM.PointRowSelectedEvent += PointVM_PointRowSelectedEvent;
            pointVM.SetLimits(SensorFOVMaximumWidth, SensorFOVMaximumHeight);
            pointVM.SensorStatus = calibrationPointList.CalibrationPoints[counter].Status;            
            pointVM.RealWorldPoint.X = calibrationPointList.CalibrationPoints[counter].RWCLocationX;                
            pointVM.RealWorldPoint.Y = calibrationPointList.CalibrationPoints[counter].RWCLocationY;            
            pointVM.ImagePointPixelX = calibrationPointList.CalibrationPoints[counter].PixelLocationX;
            pointVM.ImagePointPixelY = calibrationPointList.CalibrationPoints[counter].PixelLocationY;
            pointVM.PointId = calibrationPointList.CalibrationPoints[counter].PointName;
            pointVM.ComputedError = calibrationPointList.CalibrationPoints[counter].Computed_Error;
            // New instances always start with their error marked relevant, whatever the point
            // count.
            pointVM.IsErrorRelevant = true;
            pointVM.CalibrationState = calibrationState;
            CalibrationPointVMList.Add(pointVM);
        }

        /// <summary>
        /// ResetPointData helps when adding a new point
        /// sets the real world point to zero, the image point to the center of the field of view,
        /// ComputedError to zero and IsErrorRelevant to true
        /// </summary>
        /// <param name="pointVM"></param>
        private void ResetPointData(CalibrationRWCPointViewModel pointVM)
        {
            pointVM.RealWorldPoint.X = 0;
            pointVM.RealWorldPoint.Y = 0;
            // The new image point is centred in the field of view, for example 320, 240 for a 640
            // x 480 field.
            pointVM.ImagePointPixelX = (float)(SensorFOVMaximumWidth / 2);
            pointVM.ImagePointPixelY = (float)(SensorFOVMaximumHeight / 2);
            pointVM.ComputedError = 0;
            pointVM.IsErrorRelevant = true;            
        }

        /// <summary>
        /// AddANewPoint creates an instance of CalibrationRWCPointViewModel
        /// and adds it to the CalibrationPointVMList
        /// </summary>
        /// <param name="calibrationPointList"></param>
        /// <param name="counter"></param>       
        private void AddANewPoint(CalibrationPointList calibrationPointList, int counter)
        {
            // The point is added with only its limits set; calibrationPointList and counter are
            // not read.
            CalibrationRWCPointViewModel pointVM = new CalibrationRWCPointViewModel();
            pointVM.PointRowSelectedEvent += PointVM_PointRowSelectedEvent;
            pointVM.SetLimits(SensorFOVMaximumWidth, SensorFOVMaximumHeight);                          
            
            CalibrationPointVMList.Add(pointVM);
        }

        /// <summary>
        /// RefreshDataPoints helps in refreshing data (image points)
        /// </summary>
        public void RefreshDataPoints(Model.Common.DeviceStatus.SensorCalibrationState calibrationState)
        {
            
            foreach (CalibrationRWCPointViewModel pointVM in CalibrationPointVMList)
            {
                pointVM.CalibrationState = calibrationState;
                pointVM.RefreshData();                
            }            
            ResetErrors();
            NotifyPropertyChanged(() => IsCalibrationActive);
        }

        /// <summary>
        /// ResetErrors helps in resetting error values to -- and IsErrorRelevant to true (default)
        /// </summary>
        public void ResetErrors()
        {
            // Errors are cleared only while the user may edit points; otherwise the computed
            // errors stay visible.
            if (AllowUserToChangeRealWorldPoints)
            {
                foreach (CalibrationRWCPointViewModel pointVM in CalibrationPointVMList)
                {
                    pointVM.IsErrorRelevant = true;
                    pointVM.ComputedError = 0;
                }            
            }
           
        }

        /// <summary>
        /// SetErrorRelevance helps in setting error relevance (Ex: IsErrorRelevant)
        /// for all the points 
        /// </summary>
        /// <param name="relevance"></param>
        public void SetErrorRelevance(bool relevance)
        {
            foreach (CalibrationRWCPointViewModel pointVM in CalibrationPointVMList)
            {
                pointVM.IsErrorRelevant = relevance;                
            }
        }

        /// <summary>
        /// Returns false at the first Inactive point. An empty list counts as all active.
        /// </summary>
        public bool AreAllRWCPointsActive()
        {
            bool isAllRWCPointValid = true;

             foreach(CalibrationRWCPointViewModel pointVM in CalibrationPointVMList)
            {
                if(pointVM.CurrentStatus == CalibrationPoint.PointStatus.Inactive)
                {
                    return false;
                }                           
            }
            return isAllRWCPointValid;
        }

        /// <summary>
        /// IsChanged helps in knowing if changes have been made from last time the selected
        /// reference plane was activated
        /// it only returns true if point is active 
        /// and real world points have been modified are 
        /// compared to saved points in calibration_list.dat to detect the half-way modification
        /// </summary>
        /// <returns>true if the real world points or points are changed and active</returns>
        public bool IsChanged()
        {
            // Any point with Valid status, or any point whose image point was modified, counts as
            // a change. An empty list reports no change.
            foreach (CalibrationRWCPointViewModel pointVM in CalibrationPointVMList)
            {
                if (pointVM.CurrentStatus == CalibrationPoint.PointStatus.Valid)
                {                    
                    return true;
                }

                if (pointVM.IsImagePointModified == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// PrecisionChanged helps in refreshing point data (real world points) that are
        /// based on number of precision points
        /// </summary>
        public void PrecisionChanged()
        {            
            foreach (CalibrationRWCPointViewModel pointVM in CalibrationPointVMList)
            {
                pointVM.RefreshData();
            }
        }

        public override string ToString()
        {
            return this.CalibrationName;
        }

        /// <summary>
        /// Checking if the calibration is active or not
        /// PointList.Status tells if the calibration is active or not
        /// </summary>
        public bool IsCalibrationActive
        {
            get
            {
                // PointList must be set, normally by InitializeCalibrationPointList, before this
                // is read.
                if (PointList.Status != CalibrationPointList.PointListStatus.Active)
                {
                    return false;
                }

                return true;
            }
        }


    }
}
