#region Using Directives

using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;

#endregion

namespace BelveTor.ControlLibrary.UserControls
{
	#region ROIShapeCircleUserControlEventArgs

	/// <summary>
	/// Carries the circle for shape change events. Value is set once and is not checked for null.
	/// </summary>
	public class ROIShapeCircleUserControlEventArgs : EventArgs
	{
		public readonly ROICircle Value;

		public ROIShapeCircleUserControlEventArgs(ROICircle value)
		{
			Value = value;
		}
	}

	#endregion
}
