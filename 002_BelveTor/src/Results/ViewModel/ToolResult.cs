/*
 * View-model objects that WPF views bind to in order to show the outcome of a tool run. ToolResult
 * holds a tool's name, type, result text, execution time, pass and fail counts and status flags,
 * plus one optional details object for each kind of tool. Every setter raises change notifications
 * through the base Set helper or NotifyPropertyChanged. ToolResult also listens to its attached
 * Tool's status value, so the computed IsUnInitialized property is announced again whenever that
 * status changes. InspectionDetails, ScaledUnitDetails, CameraDetails and BarcodeDetails carry
 * per-inspection, unit-scaling, camera and barcode data, and BarcodeDetails converts scan grades
 * between numbers and letters. BarcodeDictionary maps symbology codes to display names.
 */
using log4net;
using Ookii.Dialogs.Wpf;
using OxyPlot;
using System.ComponentModel;
using System.Linq;
using BelveTor.Common;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using BelveTor.Model;
using System.Windows.Media;
using BelveTor.UserControls.ViewModel;
using BelveTor.ControlLibrary.UserControls.ViewModel;
using PdfSharp.Xps;

namespace BelveTor.Results.ViewModel
{
    public partial class ToolResultsViewModel : ViewModelBase
    {
    }


    #region PropertyViwers
    /// <summary>
    /// Class to hold the results of a tool run.  Used as object to bind to
    /// </summary>
    public class ToolResult : ViewModelBase
    {
        /// <summary>
        /// The Constructor for the ToolResult.  All the things that any ToolResult will have in common
        /// </summary>
        /// <param name="name">name of the Tool</param>
        /// <param name="toolTypeString">The type of tool</param>
        /// <param name="result">The result of the Tool</param>
        /// <param name="executionTime">How long the Tool took to run</param>
        public ToolResult(string name,
            string toolTypeString, 
            ILanguageResource result,
            string executionTime, 
            int passed, 
            int fail,
            TransformSettings paramTransformSettings)
        {
            // Only the values every result shares are taken here. Pass, PassFailContribution, the
            // status flags, ToolStatus, ErrorCode, Tool and all the details objects keep their
            // defaults (false or null) until a caller sets them. Fields are assigned directly, so
            // construction raises no change notifications.
            transformSettings = paramTransformSettings;
            _Name = name;
            _ToolTypeString = toolTypeString;
            _Result = result;
            _ExecutionTime = executionTime;
            _Passed = passed;
            _Failed = fail;
        }

        #region Public Properties
        /// <summary>
        /// Like most properties here, Name goes through the base Set helper, which is given a
        /// lambda that names the property instead of a string literal.
        /// </summary>
        string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                Set(() => Name, ref _Name, value);
            }
        }


        string _ToolTypeString;
        public string ToolTypeString
        {
            get { return _ToolTypeString; }
            set
            {
                Set(() => ToolTypeString, ref _ToolTypeString, value);
            }
        }

        ILanguageResource _Result;
        public ILanguageResource Result
        {
            get { return _Result; }
            set { Set(() => Result, ref _Result, value); }
        }
        string _ExecutionTime;
        public string ExecutionTime
        {
            get { return _ExecutionTime; }
            set
            {
                // Compares before assigning, so an unchanged time raises no PropertyChanged. This
                // setter passes the name as a string, which must be kept in step with the property
                // name if it is renamed.
                if (value == _ExecutionTime)
                    return;
                _ExecutionTime = value;
                NotifyPropertyChanged("ExecutionTime");
            }
        }
        int _Passed;
        public int Passed
        {
            get { return _Passed; }
            set { Set(() => Passed, ref _Passed, value); }
        }

        int _Failed;
        public int Failed
        {
            get { return _Failed; }
            set { Set(() => Failed, ref _Failed, value); }
        }

        bool _Pass;
        public bool Pass
        {
            get { return _Pass; }
            set { Set(() => Pass, ref _Pass, value); }
        }

        bool _PassFailContribution;
        public bool PassFailContribution
        {
            get { return _PassFailContribution; }
            set { Set(() => PassFailContribution, ref _PassFailContribution, value); }
        }

        /// <summary>
        /// ToolStatus is set by callers as its own language resource. This class does not copy it
        /// from Tool.ToolStatusValue; changes there only cause IsUnInitialized to be announced
        /// again.
        /// </summary>
        ILanguageResource _ToolStatus;
        public ILanguageResource ToolStatus
        {
            get { return _ToolStatus; }
            set { Set(() => ToolStatus, ref _ToolStatus, value); }
        }

        string _ErrorCode;
        public string ErrorCode
        {
            get { return _ErrorCode; }
            set { Set(() => ErrorCode, ref _ErrorCode, value); }
        }

        /// <summary>
        /// These flags are independent booleans. Nothing in this class keeps them mutually
        /// exclusive or derives them from Pass or from the counts.
        /// </summary>
        bool _IsPartial;
        public bool IsPartial
        {
            get { return _IsPartial; }
            set { Set(() => IsPartial, ref _IsPartial, value); }
        }

        bool _IsClipped;
        public bool IsClipped
        {
            get { return _IsClipped; }
            set { Set(() => IsClipped, ref _IsClipped, value); }
        }

        bool _IsSearchBufferFull;
        public bool IsSearchBufferFull
        {
            get { return _IsSearchBufferFull; }
            set { Set(() => IsSearchBufferFull, ref _IsSearchBufferFull, value); }
        }

        bool _IsTeachBufferFull;
        public bool IsTeachBufferFull
        {
            get { return _IsTeachBufferFull; }
            set { Set(() => IsTeachBufferFull, ref _IsTeachBufferFull, value); }
        }

        bool _IsInconclusive;
        public bool IsInconclusive
        {
            get { return _IsInconclusive; }
            set { Set(() => IsInconclusive, ref _IsInconclusive, value); }
        }

        bool _IsInconclusiveCD;
        public bool IsInconclusiveCD
        {
            get { return _IsInconclusiveCD; }
            set { Set(() => IsInconclusiveCD, ref _IsInconclusiveCD, value); }
        }


        /// <summary>
        /// None of the details objects below is created here. Each stays null until a caller
        /// assigns it, so bindings to them must tolerate null.
        /// </summary>
        AreaDetails _AreaDetails;
        public AreaDetails AreaDetails
        {
            get { return _AreaDetails; }
            set { Set(() => AreaDetails, ref _AreaDetails, value); }
        }

        CameraDetails _CameraDetails;
        public CameraDetails CameraDetails
        {
            get { return _CameraDetails; }
            set { Set(() => CameraDetails, ref _CameraDetails, value); }
        }

        BarcodeDetails _BarcodeDetails;
        public BarcodeDetails BarcodeDetails
        {
            get { return _BarcodeDetails; }
            set { Set(() => BarcodeDetails, ref _BarcodeDetails, value); }
        }

        BlemishDetails _BlemishDetails;
        public BlemishDetails BlemishDetails
        {
            get { return _BlemishDetails; }
            set { Set(() => BlemishDetails, ref _BlemishDetails, value); }
        }

        MatchDetails _MatchDetails;
        public MatchDetails MatchDetails
        {
            get { return _MatchDetails; }
            set { Set(() => MatchDetails, ref _MatchDetails, value); }
        }

        BlobDetails _BlobDetails;
        public BlobDetails BlobDetails
        {
            get { return _BlobDetails; }
            set { Set(() => BlobDetails, ref _BlobDetails, value); }
        }

        BeadDetails _BeadDetails;
        public BeadDetails BeadDetails
        {
            get { return _BeadDetails; }
            set { Set(() => BeadDetails, ref _BeadDetails, value); }
        }

        AverageGrayDetails _AverageGrayDetails;
        public AverageGrayDetails AverageGrayDetails
        {
            get { return _AverageGrayDetails; }
            set { Set(() => AverageGrayDetails, ref _AverageGrayDetails, value); }
        }

        EdgeDetails _EdgeDetails;
        public EdgeDetails EdgeDetails
        {
            get { return _EdgeDetails; }
            set { Set(() => EdgeDetails, ref _EdgeDetails, value); }
        }

        ObjectDetails _ObjectDetails;
        public ObjectDetails ObjectDetails
        {
            get { return _ObjectDetails; }
            set { Set(() => ObjectDetails, ref _ObjectDetails, value); }
        }

        LocateExDetails _LocateExDetails;
        public LocateExDetails LocateExDetails
        {
            get { return _LocateExDetails; }
            set { Set(() => LocateExDetails, ref _LocateExDetails, value); }
        }

        MathDetails _MathDetails;
        public MathDetails MathDetails
        {
            get { return _MathDetails; }
            set { Set(() => MathDetails, ref _MathDetails, value); }
        }

        MeasureDetails _MeasureDetails;
        public MeasureDetails MeasureDetails
        {
            get { return _MeasureDetails; }
            set { Set(() => MeasureDetails, ref _MeasureDetails, value); }
        }

        LogicDetails _LogicDetails;
        public LogicDetails LogicDetails
        {
            get { return _LogicDetails; }
            set { Set(() => LogicDetails, ref _LogicDetails, value); }
        }
        LineDetectDetails _LineDetectDetails;
        public LineDetectDetails LineDetectDetails
        {
            get { return _LineDetectDetails; }
            set { Set(() => LineDetectDetails, ref _LineDetectDetails, value); }
        }
        CircleDetectDetails _CircleDetectDetails;
        public CircleDetectDetails CircleDetectDetails
        {
            get { return _CircleDetectDetails; }
            set { Set(() => CircleDetectDetails, ref _CircleDetectDetails, value); }
        }
        UnspecifiedDetails _UnspecifiedDetails;
        public UnspecifiedDetails UnspecifiedDetails
        {
            get { return _UnspecifiedDetails; }
            set { Set(() => UnspecifiedDetails, ref _UnspecifiedDetails, value); }
        }
        InspectionDetails _InspectionDetails;
        public InspectionDetails InspectionDetails
        {
            get { return _InspectionDetails; }
            set { Set(() => InspectionDetails, ref _InspectionDetails, value); }
        }
        ScaledUnitDetails _ScaledUnitDetails;
        public ScaledUnitDetails ScaledUnitDetails
        {
            get { return _ScaledUnitDetails; }
            set { Set(() => ScaledUnitDetails, ref _ScaledUnitDetails, value); }
        }
        Tool _Tool;
        public Tool Tool
        {
            get { return _Tool; }
            set
            {
                // The previous tool is captured before Set overwrites _Tool, because it is still
                // needed to detach the handler from it.
                var oldTool = _Tool;

                // Handlers are rewired only when Set reports a change. Assigning the same tool
                // again therefore leaves the single subscription in place instead of adding a
                // second one.
                if (Set(() => Tool, ref _Tool, value))
                {
                    if (oldTool != null)
                    {
                        // Detaching from the old tool's status stops it from raising
                        // IsUnInitialized notifications on this result. It also stops the event
                        // from keeping this result reachable.
                        oldTool.ToolStatusValue.PropertyChanged -= ToolStatusValue_PropertyChanged;
                    }
                    if (_Tool != null)
                    {
                        // Any non-null Tool assigned here must already have a ToolStatusValue,
                        // because it is dereferenced without a check.
                        _Tool.ToolStatusValue.PropertyChanged += ToolStatusValue_PropertyChanged;
                    }
                }
            }
        }

        private void ToolStatusValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsUnInitialized has no backing field and is computed from these two status members.
            // A change to either is therefore forwarded as a change of IsUnInitialized; other
            // property names are ignored.
            if (e.PropertyName == "ActualValue" || e.PropertyName == "DataValueState")
            {
                this.NotifyPropertyChanged("IsUnInitialized");
            }
        }

        public bool IsUnInitialized
        {
            get
            {
                // A status whose state is still Unknown counts as uninitialized.
                if (_Tool != null && _Tool.ToolStatusValue.DataValueState == DataValueState.Unknown)
                {
                    return true;
                }
                // A status whose text key is ToolWaitingForTrigger also counts, even when its
                // state is known. Once a tool is set, ActualValue is read without a null check.
                if (_Tool != null && _Tool.ToolStatusValue.ActualValue.TextID == "ToolWaitingForTrigger")
                {
                    return true;
                }


                // With no tool attached, the result is never reported as uninitialized.
                return false;
            }
        }
        #endregion Public Properties
        #region Dispose
        public void Dispose()
        {
            // _Tool is cleared directly rather than through the Tool setter, so no PropertyChanged
            // is raised for Tool.
            if (_Tool != null)
            {
                _Tool.Dispose();
                _Tool = null;
            }
            // ObjectDetails is disposed, but its reference is kept on the result.
            if (ObjectDetails != null)
            {
                ObjectDetails.Dispose();

            }

        }
        ~ToolResult()
        {
            // The finalizer only records this result's name in DisposedObjectsTest and releases
            // nothing itself.
            DisposedObjectsTest.Add("~ToolResult " + _Name);
        }
        #endregion Dispose
        public void HighlightAnnotation(int index)
        {
            // Forwards the annotation index unchanged to the attached tool; with no tool the call
            // does nothing.
            if (Tool != null)
            {
                Tool.HighlightAnnotation(index);
            }
        }
    }


    #region Inspection Result

    /// <summary>
    /// One row of decoded barcode output. Each setter compares with the current value and raises
    /// PropertyChanged, by string name, only on a real change. Length is held as text, not as a
    /// number.
    /// </summary>
    public class BarcodeData : ViewModelBase
    {
        private int _Id;
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        private string _Symbol;
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol != value)
                {
                    _Symbol = value;
                    NotifyPropertyChanged("Symbol");
                }
            }
        }

        private string _Length;
        public string Length
        {
            get { return _Length; }
            set
            {
                if (_Length != value)
                {
                    _Length = value;
                    NotifyPropertyChanged("Length");
                }
            }
        }

        private string _Data;
        public string Data
        {
            get { return _Data; }
            set
            {
                if (_Data != value)
                {
                    _Data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }

        private string _ScanGrade;
        public string ScanGrade
        {
            get { return _ScanGrade; }
            set
            {
                if (_ScanGrade != value)
                {
                    _ScanGrade = value;
                    NotifyPropertyChanged("ScanGrade");
                }
            }
        }

        private bool _Visible;
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible != value)
                {
                    _Visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }
    }
    /// <summary>
    /// Per-inspection information shown alongside the tool results. Properties backed by Set notify
    /// bindings when they change. The plain auto-properties (InspectionNumber, FrameNumberValue,
    /// the sensor values, ImageExportViewerVM and HideGlobalCRC) raise nothing, so a view only sees
    /// their value when it next reads them.
    /// </summary>
    public class InspectionDetails : ViewModelBase
    {
        public ushort InspectionNumber { get; set; } // In a multi inspection job identifies which inspection we are looking at

        /// <summary>
        /// The placeholder text is what views show until a real inspection name is assigned.
        /// </summary>
        private string _InspectionName = "(waiting for trigger)"; // Name of the Inspection
        public string InspectionName
        {
            get { return _InspectionName; }
            set
            {
                Set(() => InspectionName, ref _InspectionName, value);
            }
        }


        /// <summary>
        /// Created eagerly, as in CameraDetails and BarcodeDetails, so a binding to ExecutionTimes
        /// never starts from null.
        /// </summary>
        private ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel _ExecutionTimes = new ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel();
        public ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel ExecutionTimes
        {
            get { return _ExecutionTimes; }
            set { Set(() => ExecutionTimes, ref _ExecutionTimes, value); }
        }
        private uint _CRC;
        /// <summary>
        /// The raw CRC is stored apart from the hex display strings below. This class never formats
        /// one from the other, so callers must set both.
        /// </summary>
        public uint CRC
        {
            get { return _CRC; }
            set { Set(() => CRC, ref _CRC, value); }
        }


        public Integer32Value FrameNumberValue { get; set; }
        #region Data Export Viewer

        private BannerBinaryStreamViewerControlViewModel _DataExportViewerVM;
        public BannerBinaryStreamViewerControlViewModel DataExportViewerVM
        {
            get { return _DataExportViewerVM; }
            set { Set(() => DataExportViewerVM, ref _DataExportViewerVM, value); }
        }
        #endregion Data Export Viewer

        #region Imaging export Properties
        public BannerImageExportViewerControlViewModel ImageExportViewerVM { get; set; }
        #endregion Imaging export Properties

        public StringValue SensorNameValue { get; set; }
        public StringValue IpAddressValue { get; set; }
        public Integer32Value BootNumberValue { get; set; }
        public Integer32Value HourCountValue { get; set; }
        public TimeStampValue CaptureTimeValue { get; set; }
        public StringValue FirmwareVersionValue { get; set; }

        /// <summary>
        /// Defaults to eight zero hex digits, so the display has a value before any CRC is set.
        /// </summary>
        private string _globalCRCDisplayValue = "0x00000000";
        /// <summary>
        /// a string that represents the global CRC to display as hex
        /// </summary>
        public string GlobalCRCDisplayValue
        {
            get { return _globalCRCDisplayValue; }
            set { Set(() => GlobalCRCDisplayValue, ref _globalCRCDisplayValue, value); }
        }

        /// <summary>
        /// Defaults to four zero hex digits, a shorter field than the global CRC display.
        /// </summary>
        private string _inspectionCRCDisplayValue = "0x0000";
        /// <summary>
        /// a string that represents the inspection CRC to display as hex
        /// </summary>
        public string InspectionCRCDisplayValue
        {
            get { return _inspectionCRCDisplayValue; }
            set { Set(() => InspectionCRCDisplayValue, ref _inspectionCRCDisplayValue, value); }
        }
        /// <summary>
        /// If true prevents the global CRC from being displayed
        /// </summary>
        public bool HideGlobalCRC { get; set; } = false;

        #region Dispose

        public override void Dispose()
        {
            // Base cleanup runs before the data export viewer is disposed. The viewer reference is
            // left in place afterwards.
            base.Dispose();
            if (_DataExportViewerVM != null)
            {
                _DataExportViewerVM.Dispose();
            }

        }
        #endregion Dispose
    }
    /// <summary>
    /// Describes how a measurement is shown in scaled units. It holds visibility switches for data,
    /// units, scaling and calibration, the transform mode, the measurement in both pixels and
    /// units, the multiplier as text and a calibration id.
    /// </summary>
    public class ScaledUnitDetails : ViewModelBase
    {
        public string Name { get; set; } // Name of the ScaledUnit

        private bool _ShowData; // Does it have any data to show
        public bool ShowData
        {
            get { return _ShowData; }
            set
            {
                Set<bool>(() => ShowData, ref _ShowData, value);
            }
        }

        private bool _ShowUnits;
        public bool ShowUnits
        {
            get { return _ShowUnits; }
            set
            {
                Set<bool>(() => ShowUnits, ref _ShowUnits, value);
            }
        }

        private bool _ShowScaling;
        public bool ShowScaling
        {
            get { return _ShowScaling; }
            set
            {
                Set<bool>(() => ShowScaling, ref _ShowScaling, value);
            }
        }

        private bool _ShowCalibration;
        public bool ShowCalibration
        {
            get { return _ShowCalibration; }
            set
            {
                Set<bool>(() => ShowCalibration, ref _ShowCalibration, value);
            }
        }

        private BelveTor.Model.Common.TransformModeType _TFModeType;

        //The key to get the units string
        private TextKey _unitsTextKey = TextKey.Result_Units_m;
        /// <summary>
        /// Result_Units_m is the key used until a caller picks another.
        /// </summary>
        public TextKey UnitsTextKey
        {
            get { return _unitsTextKey; }
            set { Set(() => UnitsTextKey, ref _unitsTextKey, value); }
        }

        public BelveTor.Model.Common.TransformModeType TFModeType
        {
            get { return _TFModeType; }
            set
            {
                Set<BelveTor.Model.Common.TransformModeType>(() => TFModeType, ref _TFModeType, value);
            }
        }





        /// <summary>
        /// MeasurementInUnit and MeasurementInPixels are separate inputs. This class computes
        /// neither from the other nor from Multiplier, which is held only as display text.
        /// </summary>
        private float _MeasurementInUnit;
        public float MeasurementInUnit
        {
            get { return _MeasurementInUnit; }
            set
            {
                Set<float>(() => MeasurementInUnit, ref _MeasurementInUnit, value);
            }
        }

        private float _MeasurementInPixels;
        public float MeasurementInPixels
        {
            get { return _MeasurementInPixels; }
            set
            {
                Set<float>(() => MeasurementInPixels, ref _MeasurementInPixels, value);
            }
        }

        private string _Multiplier;
        public string Multiplier
        {
            get { return _Multiplier; }
            set
            {
                Set<string>(() => Multiplier, ref _Multiplier, value);
            }
        }

        /// <summary>
        /// ModeName is free text stored apart from TFModeType; setting one does not update the
        /// other.
        /// </summary>
        private string _modeName;
        public string ModeName
        {
            get
            {
                return _modeName;
            }
            set
            {
                Set(() => ModeName, ref _modeName, value);
            }
        }

        private uint _calibrationId;
        public uint CalibrationId
        {
            get { return _calibrationId; }
            set { Set(() => CalibrationId, ref _calibrationId, value); }
        }
    }

    /// <summary>
    /// Focus starts as the base class's omitted placeholder, so a camera without a reported focus
    /// still shows a value.
    /// </summary>
    public class CameraDetails : ViewModelBase
    {

        private string _Focus = _OmittedString;
        public string Focus
        {
            get { return _Focus; }
            set
            {
                Set(() => Focus, ref _Focus, value);
            }
        }

        private ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel _ExecutionTimes = new ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel();
        public ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel ExecutionTimes
        {
            get { return _ExecutionTimes; }
            set { Set(() => ExecutionTimes, ref _ExecutionTimes, value); }
        }

    }

    /// <summary>
    /// Holds all barcodes found by one run as BarcodeData rows, plus static helpers for scan
    /// grades. Count is stored on its own and is not kept in step with the collection's size by
    /// this class.
    /// </summary>
    public class BarcodeDetails : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty collection. Replacing the whole collection notifies through Set,
        /// while adding or removing rows is reported by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<BarcodeData> _BarcodeData = new ObservableCollection<BarcodeData>();
        public ObservableCollection<BarcodeData> BarcodeData
        {
            get { return _BarcodeData; }
            set
            {
                Set(() => BarcodeData, ref _BarcodeData, value);
            }
        }

        private int _Count; // The number of barcodes
        public int Count
        {
            get { return _Count; }
            set
            {
                Set(() => Count, ref _Count, value);
            }
        }

        private ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel _ExecutionTimes = new ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel();
        public ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel ExecutionTimes
        {
            get { return _ExecutionTimes; }
            set { Set(() => ExecutionTimes, ref _ExecutionTimes, value); }
        }

        private bool _hasScanGrades = false;  // Does the Barcode Tool have ScanGrade enabled.  Currently appending an extra column to the data table
        public bool HasScanGrades
        {
            get { return _hasScanGrades; }
            set { Set(() => HasScanGrades, ref _hasScanGrades, value); }
        }

        /// <summary>
        /// Tests upper bounds from lowest to highest, so the first bound the value does not exceed
        /// decides the letter. For example, 1.45 fails the 1.4 test and passes 2.4, giving C.
        /// Negative values give the omitted placeholder, and zero gives F. Anything above 3.4,
        /// including values above 4.0, gives A.
        /// </summary>
        public static string ConvertToGrade(float floatValue)
        {
            // Returns the letter scan grade
            if (floatValue < 0)
            {
                return _OmittedString;
            }
            else if (floatValue <= 0.4f)
            {
                return "F";
            }
            else if (floatValue <= 1.4f)
            {
                return "D";
            }
            else if (floatValue <= 2.4f)
            {
                return "C";
            }
            else if (floatValue <= 3.4f)
            {
                return "B";
            }
            else
            {
                return "A";
            }
        }

        /// <summary>
        /// Returns the top of each letter's range, matching the thresholds in ConvertToGrade. Any
        /// string other than F, D, C or B, including null, a lower-case letter or the omitted
        /// placeholder, falls through to A's 4.0.
        /// </summary>
        public static float GetGradeUpperValue(string grade)
        {
            if (grade == "F")
            {
                return .4f;
            }
            else if (grade == "D")
            {
                return 1.4f;
            }
            else if (grade == "C")
            {
                return 2.4f;
            }
            else if (grade == "B")
            {
                return 3.4f;
            }
            else
            {
                return 4.0f;
            }
        }

        /// <summary>
        /// Each lower bound sits 0.1 above the previous grade's upper bound; for example, D runs
        /// from 0.5 to 1.4. ConvertToGrade puts a value in such a gap, like 0.45, into the higher
        /// grade. Unrecognised strings again fall through to A, giving 3.5.
        /// </summary>
        public static float GetGradeLowerValue(string grade)
        {
            if (grade == "F")
            {
                return 0;
            }
            else if (grade == "D")
            {
                return .5f;
            }
            else if (grade == "C")
            {
                return 1.5f;
            }
            else if (grade == "B")
            {
                return 2.5f;
            }
            else
            {
                return 3.5f;
            }

        }

        /// <summary>
        /// Starts at -1, which is not a valid index into BarcodeData, so nothing counts as selected
        /// until a caller sets it.
        /// </summary>
        int _selectedItem = -1; // The selected barcode
        public int SelectedBarcode
        {
            get { return _selectedItem; }
            set { Set(() => SelectedBarcode, ref _selectedItem, value); }
        }
    }

    /// <summary>
    /// Static lookup from a numeric symbology code to the name shown for it.
    /// </summary>
    public static class BarcodeDictionary
    {
        /// <summary>
        /// Apart from 0 and the error entry, each key is a single bit, so a value with several bits
        /// set has no entry. Indexing with an absent key throws KeyNotFoundException, so codes that
        /// are not known to be present need TryGetValue or ContainsKey. 0x80000000 exceeds
        /// int.MaxValue, so it is cast unchecked and stored as int.MinValue. The field is public
        /// and mutable, so any caller can change the shared table.
        /// </summary>
        public static Dictionary<int, string> BarcodeTypeDictionary = new Dictionary<int, string>
        {
            {0, "No Symbol" },
            {0x01, "Data Matrix (ECC200)" },
            {0x02, "Code 128" },
            {0x04, "Code 39" },
            {0x400000, "Code 93" },
            {0x08, "Codabar" },
            {0x010, "Interleaved 2 of 5" },
            {0x040, "EAN-8" },
            {0x020, "EAN-13 (UPCA)" },
            {0x8000, "EAN-13 (UPCA) Add-On" },
            {0x080, "UPC-E" },
            {0x100000, "UPC-E Add-On" },
            {0x0100, "POSTNET" },
            {0x0400, "Intelligent Mail (IMb)" },
            {0x0200, "Pharmacode" },
            {0x01000, "DataBar" },
            {0x02000, "DataBar Limited" },
            {0x04000, "DataBar Expanded" },
            {0x0800, "QR" },
            {0x010000, "Linear All" },
            {0x0200000, "PDF417" },
            {unchecked((int)0x80000000), "Error" }
        };
    }



    #endregion Inspection Result
}
    #endregion
