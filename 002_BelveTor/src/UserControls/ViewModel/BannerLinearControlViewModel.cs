/*
 * Builds a view model for linear barcode symbology settings by wrapping named entries of a
 * layout-data aggregate in boolean or enumeration value view models. The constructor looks up each
 * entry by key and subscribes to change events on fifteen symbology toggles. Any change on one of
 * those toggles raises a notification for LinearSelection, so bound views read it again.
 * LinearSelection counts the enabled toggles and returns localized text: the name of the single
 * enabled symbology, a multiple-selection text, or a custom text when none is enabled.
 */
#region Using Directives

using BelveTor.Languages;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

using BelveTor.Converters;
using BelveTor.Model.Layouts;

using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using System.Reflection.Emit;

using log4net;
#endregion // Using Directives

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// Implements the required elements to manage parameters in verification job tools.
    /// </summary>
    public class BannerLinearControlViewModel : LayoutDataViewModel
    {
        /// <summary>
        /// Holds the text most recently computed by LinearSelection. Every read of that getter
        /// overwrites it, so a value assigned from outside lasts only until the next read.
        /// </summary>
        public string linearSummary { get; set; }

        #region Private Members
        /// <summary>
        /// Let's instantiate our Logger in the class
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// Class constructor accepting a reference to the containing tool ViewModel, a model LayoutDataAggregate; 
        /// </summary>
        /// <param name="toolVm">A reference to the containing tool ViewModel</param>
        /// <param name="layoutDataAggregate">The underlying LayoutDataAggregate used for configuration of the underlying decoder</param>
        public BannerLinearControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            // Each aggregate key matches the name of the property it fills. Every indexed entry is
            // cast to LayoutData, so an entry of any other type makes the constructor throw an
            // InvalidCastException.
            AllLinear = new BooleanValueViewModel((LayoutData)layoutDataAggregate["AllLinear"]);
            Code128 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Code128"]);
            Code39 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Code39"]);
            Code93 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Code93"]);
            CODABAR = new BooleanValueViewModel((LayoutData)layoutDataAggregate["CODABAR"]);
            Interleaved2of5 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Interleaved2of5"]);
            EAN_8 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["EAN_8"]);
            EAN_13 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["EAN_13"]);
            EAN_13_EX = new BooleanValueViewModel((LayoutData)layoutDataAggregate["EAN_13_EX"]);
            UPCE = new BooleanValueViewModel((LayoutData)layoutDataAggregate["UPCE"]);
            UPCE_EX = new BooleanValueViewModel((LayoutData)layoutDataAggregate["UPCE_EX"]);
            Pharmacode = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Pharmacode"]);
            // The Pharmacode scan direction and the three Pdf417 settings use the enumeration
            // wrapper instead of the boolean one, and LinearSelection does not read them.
            PharmacodeScanDirection = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["PharmacodeScanDirection"]);
            DataBar = new BooleanValueViewModel((LayoutData)layoutDataAggregate["DataBar"]);
            DataBarLimited = new BooleanValueViewModel((LayoutData)layoutDataAggregate["DataBarLimited"]);
            DataBarExpanded = new BooleanValueViewModel((LayoutData)layoutDataAggregate["DataBarExpanded"]);
            Pdf417 = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Pdf417"]);
            Pdf417DecoderMode = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Pdf417DecoderMode"]);
            Pdf417ScanDirection = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Pdf417ScanDirection"]);
            Pdf417BWAdjust = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Pdf417BWAdjust"]);
            Checksum = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Checksum"]);
            RelaxedQuietZone = new BooleanValueViewModel((LayoutData)layoutDataAggregate["RelaxedQuietZone"]);


            // Update Parameter viewmodel for a change on symbology
            Code128.PropertyChanged += Parameter_PropertyChanged;
            // Only the fifteen toggles that LinearSelection checks are subscribed. AllLinear,
            // Checksum, RelaxedQuietZone and the enumeration settings do not affect the summary
            // and are not hooked. A toggle added to LinearSelection also needs a subscription
            // here, or the summary will not refresh when it changes.
            Code39.PropertyChanged += Parameter_PropertyChanged;
            Code93.PropertyChanged += Parameter_PropertyChanged;
            CODABAR.PropertyChanged += Parameter_PropertyChanged;
            Interleaved2of5.PropertyChanged += Parameter_PropertyChanged;
            EAN_8.PropertyChanged += Parameter_PropertyChanged;
            EAN_13.PropertyChanged += Parameter_PropertyChanged;
            EAN_13_EX.PropertyChanged += Parameter_PropertyChanged;
            UPCE.PropertyChanged += Parameter_PropertyChanged;
            UPCE_EX.PropertyChanged += Parameter_PropertyChanged;
            Pharmacode.PropertyChanged += Parameter_PropertyChanged;
            DataBar.PropertyChanged += Parameter_PropertyChanged;
            DataBarLimited.PropertyChanged += Parameter_PropertyChanged;
            DataBarExpanded.PropertyChanged += Parameter_PropertyChanged;
            Pdf417.PropertyChanged += Parameter_PropertyChanged;

        }

        /// <summary>
        /// The handler ignores the sender and the changed property name. Any PropertyChanged raised
        /// by a subscribed toggle triggers re-evaluation, not only a change to its value.
        /// </summary>
        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The string must match the LinearSelection property name exactly, or bindings to the
            // summary are not refreshed.
            NotifyPropertyChanged("LinearSelection");
        }
        #endregion // Constructor / Destructor

        #region Public Properties

        /// <summary>
        /// These setters only replace the wrapper reference and raise no notification. A replaced
        /// toggle is not subscribed by the constructor's handlers, so changes on the new instance
        /// do not refresh LinearSelection.
        /// </summary>
        public BooleanValueViewModel AllLinear { get; set; }
        public BooleanValueViewModel Code128 { get; set; }
        public BooleanValueViewModel Code39 { get; set; }
        public BooleanValueViewModel Code93 { get; set; }
        public BooleanValueViewModel CODABAR { get; set; }
        public BooleanValueViewModel Interleaved2of5 { get; set; }
        public BooleanValueViewModel EAN_8 { get; set; }
        public BooleanValueViewModel EAN_13 { get; set; }
        public BooleanValueViewModel EAN_13_EX { get; set; }
        public BooleanValueViewModel UPCE { get; set; }
        public BooleanValueViewModel UPCE_EX { get; set; }
        public BooleanValueViewModel Pharmacode { get; set; }
        public EnumerationValueViewModel PharmacodeScanDirection { get; set; }
        public BooleanValueViewModel DataBar { get; set; }
        public BooleanValueViewModel DataBarLimited { get; set; }
        public BooleanValueViewModel DataBarExpanded { get; set; }
        public BooleanValueViewModel Pdf417 { get; set; }
        public EnumerationValueViewModel Pdf417DecoderMode { get; set; }
        public EnumerationValueViewModel Pdf417ScanDirection { get; set; }
        public EnumerationValueViewModel Pdf417BWAdjust { get; set; }
        public BooleanValueViewModel Checksum { get; set; }
        public BooleanValueViewModel RelaxedQuietZone { get; set; }

        /// <summary>
        /// Read-only and recomputed on every get; nothing is cached apart from the side copy left
        /// in linearSummary.
        /// </summary>
        public string LinearSelection
        {
            get
            {
                // Worked cases: if only Pdf417 is enabled, the count is 1 and the Pdf417 name is
                // returned. If Code39 and EAN_13 are enabled, the count is 2 and the
                // multiple-selection text replaces the last name written. If nothing is enabled,
                // the count is 0 and the custom text is returned.
                var filterCount = 0;
                // The checks run in a fixed order, and each enabled toggle overwrites
                // linearSummary. When exactly one toggle is enabled, its name is therefore the
                // value left after the checks.
                if (Code128.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_Code128); }
                if (Code39.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_Code39); }
                if (Code93.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_Code93); }
                if (CODABAR.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_CODABAR); }
                if (Interleaved2of5.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_Interleaved2of5); }
                if (EAN_8.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_EAN_8); }
                if (EAN_13.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_EAN_13); }
                if (EAN_13_EX.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_EAN_13_EX); }
                if (UPCE.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_UPCE); }
                if (UPCE_EX.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_UPCE_EX); }
                if (Pharmacode.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_Pharmacode); }
                if (DataBar.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_DataBar); }
                if (DataBarLimited.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_DataBarLimited); }
                if (DataBarExpanded.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_DataBarExpanded); }
                if (Pdf417.ParameterValue) { filterCount = filterCount + 1; linearSummary = LanguageConverter.ConvertTextKey(TextKey.Symbology_Pdf417); }
                // With more than one toggle enabled, the last symbology name written is discarded.
                // The else branch can only mean a count of zero, because the count starts at 0 and
                // only increases.
                if (filterCount > 1) { linearSummary = LanguageConverter.ConvertTextKey(TextKey.Format_HighDensityFilters); }
                else if(filterCount != 1) { linearSummary = LanguageConverter.ConvertTextKey(TextKey.Format_Custom); }

                // The value is returned and also left in linearSummary.
                return linearSummary;
            }
        }

        
        #endregion // Public Properties

        #region Event Handlers


        #endregion // Event Handlers

        #region Instance methods


        #endregion // Instance methods
    }
}
