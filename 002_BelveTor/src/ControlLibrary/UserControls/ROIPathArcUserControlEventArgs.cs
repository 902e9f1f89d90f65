/*
 * Carries one ROIRectangle as an event payload, fixed at construction and read-only afterwards.
 */
using System;

namespace BelveTor.ControlLibrary.UserControls
{
    public class ROIPathArcUserControlEventArgs : EventArgs
    {
        public readonly BelveTor.Model.Common.ROIRectangle Value;

        public ROIPathArcUserControlEventArgs(BelveTor.Model.Common.ROIRectangle value)
        {
            Value = value;
        }
    }
}
