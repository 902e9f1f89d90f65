#region Using Directives

using BelveTor.Languages;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

using BelveTor.Converters;
using BelveTor.Model.Layouts;

using System;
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
    public class BannerQrCodeControlViewModel : LayoutDataViewModel
    {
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
        public BannerQrCodeControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            // Each key must name an entry in the aggregate that is a LayoutData, or the cast
            // fails. This panel only wraps the entries; it keeps no summary and subscribes to no
            // changes.
            QRCode = new BooleanValueViewModel((LayoutData)layoutDataAggregate["QRCode"]);
            // Type and Color are wrapped as enumeration values, while QRCode and MirrorMode are
            // boolean switches. Each entry must hold the matching kind of value.
            Type = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Type"]);
            RelaxedQuietZone = new BooleanValueViewModel((LayoutData)layoutDataAggregate["RelaxedQuietZone"]);
            Color = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Color"]);
            MirrorMode = new BooleanValueViewModel((LayoutData)layoutDataAggregate["MirrorMode"]);
        }

        #endregion // Constructor / Destructor

        #region Public Properties

        /// <summary>
        /// These wrappers are assigned once in the constructor. Replacing one through its setter
        /// raises no change notification.
        /// </summary>
        public BooleanValueViewModel QRCode { get; set; }
        public EnumerationValueViewModel Type { get; set; }
        public BooleanValueViewModel RelaxedQuietZone { get; set; }
        public EnumerationValueViewModel Color { get; set; }
        public BooleanValueViewModel MirrorMode { get; set; }

        #endregion // Public Properties

        #region Event Handlers


        #endregion // Event Handlers

        #region Instance methods


        #endregion // Instance methods
    }
}
