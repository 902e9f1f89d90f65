using log4net;
using System;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using System.ComponentModel;
using BelveTor.Common;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// This is the View Model for the BannerDataMatrixControlViewModel
    /// </summary>
    public class BannerDataMatrixControlViewModel : LayoutDataViewModel
    {
        #region Private Members

        /// <summary>
        /// The logger is named after the declaring type found through reflection, so its log
        /// entries are grouped under this view model's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion Private Members

        #region Public Properties
        /// <summary>
        /// Gets or sets the data matrix.
        /// </summary>
        /// <value>The data matrix view model.</value>
        public BooleanValueViewModel DataMatrix { get; set; }
        /// <summary>
        /// Gets or sets the speed mode.
        /// </summary>
        /// <value>The speed mode view model.</value>
        public EnumerationValueViewModel SpeedMode { get; set; }
        /// <summary>
        /// Gets or sets the color of the symbol.
        /// </summary>
        /// <value>The color of the symbol view model.</value>
        public EnumerationValueViewModel SymbolColor { get; set; }
        /// <summary>
        /// Gets or sets the dot peened.
        /// </summary>
        /// <value>The dot peened view model.</value>
        public BooleanValueViewModel DotPeened { get; set; }
        /// <summary>
        /// Gets or sets the mirror mode.
        /// </summary>
        /// <value>The mirror mode view model.</value>
        public BooleanValueViewModel MirrorMode { get; set; }
        /// <summary>
        /// Gets or sets the relaxed quietzone.
        /// </summary>
        /// <value>The relaxed quietzone view model.</value>
        public BooleanValueViewModel RelaxedQuietzone { get; set; }
        /// <summary>
        /// Gets or sets the filters none.
        /// </summary>
        /// <value>The filters none view model.</value>
        public BooleanValueViewModel FiltersNone { get; set; }
        /// <summary>
        /// Gets or sets the filters non uniform.
        /// </summary>
        /// <value>The filters non uniform view model.</value>
        public BooleanValueViewModel FiltersNonUniform { get; set; }
        /// <summary>
        /// Gets or sets the out of focus enable.
        /// </summary>
        /// <value>The out of focus enable view model.</value>
        public BooleanValueViewModel OutOfFocusEnable { get; set; }
        /// <summary>
        /// Gets or sets the out of focus level1.
        /// </summary>
        /// <value>The out of focus level1 view model.</value>
        public BooleanValueViewModel OutOfFocusLevel1 { get; set; }
        /// <summary>
        /// Gets or sets the out of focus level2.
        /// </summary>
        /// <value>The out of focus level2 view model.</value>
        public BooleanValueViewModel OutOfFocusLevel2 { get; set; }
        /// <summary>
        /// Gets or sets the out of focus level3.
        /// </summary>
        /// <value>The out of focus level3 view model.</value>
        public BooleanValueViewModel OutOfFocusLevel3 { get; set; }
        /// <summary>
        /// Gets or sets the out of focus level4.
        /// </summary>
        /// <value>The out of focus level4 view model.</value>
        public BooleanValueViewModel OutOfFocusLevel4 { get; set; }
        /// <summary>
        /// Gets or sets the qR code.
        /// </summary>
        /// <value>The qR code view model.</value>
        public BooleanValueViewModel QRCode { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type view model.</value>
        public EnumerationValueViewModel Type { get; set; }
        /// <summary>
        /// Gets or sets the qR relaxed quiet zone.
        /// </summary>
        /// <value>The qR relaxed quiet zone view model.</value>
        public BooleanValueViewModel QRRelaxedQuietZone { get; set; }
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color view model.</value>
        public EnumerationValueViewModel Color { get; set; }
        /// <summary>
        /// Gets or sets the qR mirror mode.
        /// </summary>
        /// <value>The qR mirror mode view model.</value>
        public BooleanValueViewModel QRMirrorMode { get; set; }
        /// <summary>
        /// Gets the DM QR selection.
        /// </summary>
        /// <value>The DM QR selection.</value>
        public string DM_QR_Selection
        {
            // This value is computed on every read and never stored. It depends only on the
            // current DataMatrix and QRCode values, so it is always up to date whenever it is
            // re-read after a change notification.
            get
            {
                // Both checks must come before the single-type checks. If they are reordered, the
                // combined text is never returned, because the DataMatrix-only branch would catch
                // the case where both are on.
                if (DataMatrix.ParameterValue && QRCode.ParameterValue)
                {
                    // The text comes from LanguageConverter, so it follows the active language
                    // when the value is read, not when the view model is built.
                    return LanguageConverter.ConvertTextKey(TextKey.BCFMatrixBoth_Name);
                }
                else if (DataMatrix.ParameterValue)
                {
                    return LanguageConverter.ConvertTextKey(TextKey.DataMatrix_Name);
                }
                else if (QRCode.ParameterValue)
                {
                    return LanguageConverter.ConvertTextKey(TextKey.QRCode_Name);
                }
                else
                {
                    // Reached only when neither code type is enabled, so the panel shows explicit
                    // "none" text rather than an empty string.
                    return LanguageConverter.ConvertTextKey(TextKey.BannerDataMatrixControlViewModel_Name_None);
                }
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="BannerDataMatrixControlViewModel"/> class.
        /// </summary>
        /// <param name="toolVm">The tool vm.</param>
        /// <param name="layoutDataAggregate">The layout data aggregate.</param>
        public BannerDataMatrixControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            // Every child view model is built from the aggregate entry under the same key as its
            // property name. The keys have to match the layout data exactly, and DataMatrix and
            // QRCode must exist before the listeners below are attached. The getter of
            // DM_QR_Selection also reads both without a null check.
            DataMatrix = new BooleanValueViewModel(layoutDataAggregate["DataMatrix"]);
            SpeedMode = new EnumerationValueViewModel(layoutDataAggregate["SpeedMode"]);
            SymbolColor = new EnumerationValueViewModel(layoutDataAggregate["SymbolColor"]);
            DotPeened = new BooleanValueViewModel(layoutDataAggregate["DotPeened"]);
            MirrorMode = new BooleanValueViewModel(layoutDataAggregate["MirrorMode"]);
            RelaxedQuietzone = new BooleanValueViewModel(layoutDataAggregate["RelaxedQuietzone"]);
            FiltersNone = new BooleanValueViewModel(layoutDataAggregate["FiltersNone"]);
            FiltersNonUniform = new BooleanValueViewModel(layoutDataAggregate["FiltersNonUniform"]);
            OutOfFocusEnable = new BooleanValueViewModel(layoutDataAggregate["OutOfFocusEnable"]);
            OutOfFocusLevel1 = new BooleanValueViewModel(layoutDataAggregate["OutOfFocusLevel1"]);
            OutOfFocusLevel2 = new BooleanValueViewModel(layoutDataAggregate["OutOfFocusLevel2"]);
            OutOfFocusLevel3 = new BooleanValueViewModel(layoutDataAggregate["OutOfFocusLevel3"]);
            OutOfFocusLevel4 = new BooleanValueViewModel(layoutDataAggregate["OutOfFocusLevel4"]);
            QRCode = new BooleanValueViewModel(layoutDataAggregate["QRCode"]);
            Type = new EnumerationValueViewModel(layoutDataAggregate["Type"]);
            QRRelaxedQuietZone = new BooleanValueViewModel(layoutDataAggregate["QRRelaxedQuietZone"]);
            Color = new EnumerationValueViewModel(layoutDataAggregate["Color"]);
            QRMirrorMode = new BooleanValueViewModel(layoutDataAggregate["QRMirrorMode"]);

            //Set the listeners
            DataMatrix.Parameter.PropertyChanged += new PropertyChangedEventHandler(Parameter_PropertyChanged);
            // DataMatrix and QRCode are the only parameters whose changes are listened to, because
            // they are the only inputs to DM_QR_Selection. If another parameter is ever used to
            // build that text, it needs a handler here too, or the shown text will go stale.
            QRCode.Parameter.PropertyChanged += new PropertyChangedEventHandler(Parameter_PropertyChanged);
        }

        #region event handlers

        /// <summary>
        /// Handles the PropertyChanged event of the Parameter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Notify property changed
            NotifyPropertyChanged("DM_QR_Selection");
        }

        #endregion event handlers
    }
}
