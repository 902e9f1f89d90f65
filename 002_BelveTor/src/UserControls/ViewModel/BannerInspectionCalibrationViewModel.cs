/*
 * Keeps a calibration selection list in sync with an integer layout parameter that stores a
 * calibration id. The constructor wraps the aggregate's first value in an Integer32ValueViewModel,
 * reads the stored id, and subscribes to parameter changes and the tool's calibration-list event.
 * Both handlers re-run InitializeSelectedCalibration, which sets visibility and the list source
 * depending on whether the parameter is locked, then picks the matching entry and flags a test
 * failure when none is active. Going the other way, setting SelectedCalibration writes the chosen
 * id into the parameter and pushes it to the server; Dispose removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using BelveTor.Events;
using BelveTor.InspectionLog.ViewModel;
using BelveTor.Model.Common;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// The view-model to handle the display and update of the calibration selected for an inspection.
    /// </summary>
    public class BannerInspectionCalibrationViewModel : LayoutDataViewModel
    {
        #region Private Members

        /// <summary>
        /// Either the tool's current calibration list or, when the parameter is locked, a one-entry
        /// list built from the stored id.
        /// </summary>
        private List<CalibrationInfo> _calibrationInfoList;

        private CalibrationInfo _selectedCalibration;

        private ToolParameterViewModel _valueViewModel;

        /// <summary>
        /// Only element 0 of the aggregate's DataValues is ever used.
        /// </summary>
        private LayoutDataAggregateValue _aggregateValue;

        #endregion

        #region Public Properties

        public List<CalibrationInfo> CalibrationInfoList
        {
            get { return _calibrationInfoList; }
            set { Set(() => CalibrationInfoList, ref _calibrationInfoList, value); }
        }

        public CalibrationInfo SelectedCalibration
        {
            get { return _selectedCalibration; }

            set
            {
                // The setter raises no change notification itself, which is why
                // InitializeSelectedCalibration calls NotifyPropertyChanged after assigning.
                if (value != _selectedCalibration)
                {
                    _selectedCalibration = value;
                    SetSelectedCalibration();
                }
            }
        }

        public ToolParameterViewModel ValueViewModel
        {
            get { return _valueViewModel; }
            set { if (_valueViewModel != value) Set(() => ValueViewModel, ref _valueViewModel, value); }
        }

        /// <summary>
        /// Calibration id last read from or written to the parameter; it is a plain auto-property
        /// with no change notification.
        /// </summary>
        public int SelectedCalibrationIndex { get; set; }

        #endregion

        #region Constructors

        public BannerInspectionCalibrationViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
            // DataValues is indexed without a count check, so an empty collection throws here
            // rather than hiding the view.
            _aggregateValue = layoutDataAggregate.DataValues[0];
            if (_aggregateValue != null && _aggregateValue.DataValue != null)
            {
                ValueViewModel = new Integer32ValueViewModel(_aggregateValue);
                ValueViewModel.Parameter.PropertyChanged += Parameter_PropertyChanged;
                // Handlers are attached only when a data value exists; otherwise the view is
                // hidden, and Dispose's null checks cover that case.
                toolVM.CalibrationListChangeEvent += ToolVM_CalibrationListChangeEvent;

                // The cast assumes the parameter is an Integer32Value; any other type throws
                // InvalidCastException.
                Integer32Value tmp = (Integer32Value)ValueViewModel.Parameter;
                SelectedCalibrationIndex = tmp.ActualValue;
                
                InitializeSelectedCalibration();
            }
            else
            {
                IsVisible = false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Any property change on the parameter, whatever e.PropertyName is, re-reads the id and
        /// refreshes the selection.
        /// </summary>
        void Parameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Integer32Value tmp = (Integer32Value) ValueViewModel.Parameter;
            SelectedCalibrationIndex = tmp.ActualValue;
            InitializeSelectedCalibration();
        }

        /// <summary>
        /// This event is raised when the calibration list of the tool changes,
        /// so that SelectedCalibration is refreshed.
        /// </summary>
        void ToolVM_CalibrationListChangeEvent(object sender, EventArgs e)
        {
            InitializeSelectedCalibration();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the selected calibration using the CalibrationListUpdatedEventInformation.
        /// </summary>
        private void InitializeSelectedCalibration()
        {
            if (ToolVM != null)
            {
                // When the layout parameter is not locked then just let it work using the general
                // properties from the tool
                if (!ValueViewModel.Parameter.IsLocked)
                {
                    CalibrationListUpdatedEventInfo clei = ToolVM.CalibrationListUpdatedEventInformation;
                    // A null info object hides the view, as does a camera calibration tool.
                    IsVisible = !ToolVM.IsCameraCalibrationTool && (clei != null && clei.IsCalibrationMode);


                    if (clei != null)
                    {
                        // A null list leaves the previous CalibrationInfoList in place.
                        if (clei.CalibrationInfoList != null)
                        {
                            CalibrationInfoList = clei.CalibrationInfoList;
                        }
                    }
                }

                // When the layout parameter is locked then need to make sure it is visible and also
                // use the layout parameter to populate the CalibrationInfoList with the specific last locked
                // stored value
                else
                {
                    // In the locked case the tool's list is ignored. If the notifier is not an
                    // InspectionLogViewModel, both visibility and the list keep their previous
                    // values.
                    InspectionLogViewModel ilvm = ToolVM.SensorContext.InspectionNotifier as InspectionLogViewModel;
                    if (ilvm != null)
                    {
                        TransformModeType mode = ilvm.InspectionLog.CalibrationSettings.TransformMode;
                        IsVisible = IsCalibrationMode(mode);

                        CalibrationInfoList = new List<CalibrationInfo>();
                        // This single entry is active and carries the stored id, so the lookup
                        // below always finds it and the test passes.
                        CalibrationInfoList.Add(new CalibrationInfo() { CalibrationId = SelectedCalibrationIndex, IsActive = true });
                    }
                }
                
                // This will update the combo box to select the proper selected item
                if (CalibrationInfoList != null && IsVisible)
                {
                    // For example, stored id 2 with entries 0 and 1 yields null and sets
                    // IsTestFailed; an entry 2 with IsActive false also fails. Because a match
                    // carries the same id, the setter pushes nothing back here.
                    SelectedCalibration = CalibrationInfoList.FirstOrDefault(c => c.CalibrationId == SelectedCalibrationIndex);
                    
                    NotifyPropertyChanged(() => SelectedCalibration);

                    if (SelectedCalibration == null || SelectedCalibration.IsActive == false)
                    {
                        IsTestFailed = true;
                    }
                    else
                    {
                        IsTestFailed = false;
                    }

                }
            }
            else
            {
                IsVisible = false;
            }
        }


        /// <summary>
        /// Returns true only for the four listed transform modes; every other value gives false.
        /// </summary>
        private bool IsCalibrationMode(TransformModeType mode)
        {
            switch (mode)
            {
                case TransformModeType.Threepoint:
                case TransformModeType.Linear:
                case TransformModeType.Linkpoint:
                case TransformModeType.TwoAxis:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This method will set the selected calibration in the Integer32Value.
        /// </summary>
        private void SetSelectedCalibration()
        {
            if (SelectedCalibration != null)
            {
                var selectedCalibrationIndex = SelectedCalibration.CalibrationId;
                Integer32Value tmpValue = (Integer32Value)ValueViewModel.Parameter;
                // Storing the new id before the push means a refresh triggered from the parameter
                // side finds the id already current. Re-selecting the same id pushes nothing.
                if (SelectedCalibrationIndex != selectedCalibrationIndex && tmpValue != null)
                {
                    SelectedCalibrationIndex = selectedCalibrationIndex;
                    tmpValue.PendingValue = selectedCalibrationIndex;
                    tmpValue.PushValueToServer();
                }
            }
        }

        #endregion

        #region Public/Protected Methods

        /// <summary>
        /// Detaches both handlers so that neither the parameter nor the tool keeps calling into
        /// this view-model after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (ValueViewModel != null)
            {
                ValueViewModel.Parameter.PropertyChanged -= Parameter_PropertyChanged;
            }
            if (ToolVM != null)
            {
                ToolVM.CalibrationListChangeEvent -= ToolVM_CalibrationListChangeEvent;
            }

            base.Dispose();
        }
        #endregion
    }
}
