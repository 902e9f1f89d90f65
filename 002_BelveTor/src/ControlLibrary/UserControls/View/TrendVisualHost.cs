#region File Description
//******************************************************************************
// File:        TrendVisualHost.cs
//
// Description: WPF Visual Element that can contain DVs
//
// This allows a host to be added to a Canvas
// It then fills the canvas with the Visuals 
//
//******************************************************************************
#endregion

#region Namespace Inclusions

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

#endregion Namespace Inclusions

namespace BelveTor.ControlLibrary.UserControls.View
{
	/// <summary>
	/// Holds DrawingVisuals directly so trend drawings can sit on a Canvas without one element per
	/// shape.
	/// </summary>
	public class TrendVisualHost : FrameworkElement
	{
		private readonly VisualCollection _Children;
		public TrendVisualHost()
		{
			// Creating the collection with this host as parent makes each added visual a child of
			// the host.
			_Children = new VisualCollection(this);
		}

		public void AddItem(DrawingVisual item)
		{
			_Children.Add(item);
		}

		// Need to provide the following properties/method to the host by overriding these members of
		// the FrameworkElement base class.
		protected override Int32 VisualChildrenCount { get { return _Children.Count; } }
		/// <summary>
		/// WPF walks children through this index; anything outside 0..Count-1 throws.
		/// </summary>
		protected override Visual GetVisualChild(Int32 index)
		{
			if (index < 0 || index >= _Children.Count)
				throw new ArgumentOutOfRangeException();

			return _Children[index];
		}
	}
}
