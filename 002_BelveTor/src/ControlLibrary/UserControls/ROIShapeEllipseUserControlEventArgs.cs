/*
 * Carries one ROIEllipse as an event's payload, set once in the constructor and read through a
 * public field.
 */
using System;
using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// Event args for ROIControl events.
    /// </summary>
    public class ROIShapeEllipseUserControlEventArgs : EventArgs
    {
        #region Public Data Fields

        /// <summary>
        /// Readonly, so handlers cannot reassign it; null passes through unchecked.
        /// </summary>
        public readonly ROIEllipse Value;

        #endregion Public Data Fields

        public ROIShapeEllipseUserControlEventArgs(ROIEllipse value)
        {
            Value = value;
        }
    }
}
