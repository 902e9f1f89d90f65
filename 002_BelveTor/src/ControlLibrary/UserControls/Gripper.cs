/*
 * Defines an abstract WPF shape that acts as a drag handle, and a group that applies settings to
 * many such handles at once. Each gripper is its own grabber shape and owns a GripperHandler,
 * which carries its event, cursor shape and cursor parent. After the transform group is set,
 * assigning a viewport rectangle recomputes how much of the shape's transformed outline lies
 * inside that viewport. GripperGroup holds grippers through IGripper and forwards visibility,
 * opacity, colours, zoom, cursor, event subscriptions and disposal to each one in turn.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Runtime;

using static BelveTor.Model.Common.ZoomLevels;
using BelveTor.ViewModel;


namespace BelveTor.ControlLibrary.UserControls
{
	/// <summary>
	/// METHODS:
	///  UpdateVisibleArea(); expensive to call 
	/// </summary>
	public abstract class Gripper : Shape, IGripper
	{
		readonly GripperHandler				_GripperHandler = new GripperHandler();
		readonly Shape						_GripperGrabber;
		double								_VisibleArea;
		Rect								_ViewPortRectangle;
		System.Windows.Media.TransformGroup _TransformGroup;
		
	
		public Gripper()
		{
			// The grabber is this shape itself, so stroke, opacity and the exposed Visual all act
			// on the gripper.
			_GripperGrabber 		= this;
			// The shape takes no mouse hits itself.
			IsHitTestVisible	    = false;				
		}
		
				
		public virtual void SetColorScheme(Brush backGroundBrush, Brush textBrush)
		{
			// Only the stroke is set here; textBrush is ignored in this base class.
			_GripperGrabber.Stroke = backGroundBrush;
		}
		//e.g. 0.2 is 0.2*255 = 51 alpha channel color of brush.
		public double HitTestOpacity
		{
		  set
		  {
		  	// The value is clamped to 0..1, so -0.5 gives 0, 1.7 gives 1 and 0.2 stays 0.2.
		  	if(value < 0)
		  		_GripperGrabber.Opacity = 0;
		  	else if(value> 1)
		  		_GripperGrabber.Opacity = 1;
		  	else 
		  		_GripperGrabber.Opacity = value;
		  }
		}
		
		public System.Windows.Media.TransformGroup TransformGroup
		{
			set{_TransformGroup = value;}
		}
		public virtual Entry ZoomLevel
		{
			set{}//unused			 
		}

		public System.Windows.Media.Visual Visual
		{get{return _GripperGrabber;}}
		

		public double VisibleArea
		{get{return _VisibleArea;}}
		/// <summary>
		/// Recalculates VisibleArea if value has changed since last update.
		/// </summary>
		public Rect ViewPortRectangle
		{
			set
			{
				// An equal rectangle is ignored, which avoids the costly area recomputation.
				if(value != _ViewPortRectangle)
				{
					_ViewPortRectangle	= value;
					UpdateVisibleArea();
				}
			}
		}

		/// <summary>
		/// Expects TransformGroup to be set first, since it is applied to the rendered outline
		/// before the intersection is taken.
		/// </summary>
		public void UpdateVisibleArea()
		{
			Geometry geometry = _GripperGrabber.RenderedGeometry;
				// This assigns the transform onto the rendered geometry object itself rather than
				// onto a copy.
				geometry.Transform = _TransformGroup;
				
			Geometry viewPort	 = new RectangleGeometry(_ViewPortRectangle);
			Geometry intersection = Geometry.Combine(geometry,viewPort,GeometryCombineMode.Intersect,null);
				// The area of the overlap between the transformed outline and the viewport
				// rectangle.
				_VisibleArea	   = intersection.GetArea();
				
				//If the entire viewport is covered set VisibleArea to -1
				if(viewPort.GetArea() < _VisibleArea+GripperHandler.BOUNDS_VISIBILITY_TOLERANCE)
					_VisibleArea = -1;
		}
		
		/// <summary>
		/// Publically exposes the GripperHandler
		/// </summary>
		public GripperHandler GripperHandler
		{
			get{return _GripperHandler;}
		}
		
		/// <summary>
		/// Disposes the GripperHandler.
		/// </summary>
		public void Dispose()
		{
			_GripperHandler.Dispose();
		}
		
		/// <summary>
		/// Needed for IGripper interface to work.
		/// </summary>
		System.Windows.Visibility IGripper.Visibility
		{
			get{return this.Visibility;}
			set{this.Visibility = value;}
		}
	}
	

	
	/// <summary>
	/// Class for Grouping grippers.
	/// </summary>
	public class GripperGroup
	{
		List<IGripper> _Grippers = new List<IGripper>();
		
		public GripperGroup()
		{}

		public void Add(IGripper iGripper)
		{
			// Null is rejected, but duplicates are not, so the same gripper can be added twice.
			if(iGripper == null)
				throw new ArgumentNullException("iGripper");
			
			_Grippers.Add(iGripper);			
		}
		public void Remove(IGripper iGripper)
		{
			if(iGripper == null)
				throw new ArgumentNullException("iGripper");
			
			// List.Remove takes out only the first matching entry and does nothing if none is
			// found.
			_Grippers.Remove(iGripper);			
		}
		
		public void SetVisibilityAllGrippers(Visibility visibility)
		{
			foreach(IGripper iGripper in _Grippers)
				iGripper.Visibility = visibility;
		}
		
		/// <summary>
		/// Only grippers already in the group are subscribed; grippers added later do not receive
		/// this handler.
		/// </summary>
		public void Subscribe(EventHandler<GripperEventArgs> eventHandler)
		{
			foreach(IGripper grip in _Grippers)
				grip.GripperHandler.GripperEvent += eventHandler;
		}
		public void Unsubscribe(EventHandler<GripperEventArgs> eventHandler)
		{
			foreach(IGripper grip in _Grippers)
				grip.GripperHandler.GripperEvent -= eventHandler;
		}
		
		public void SetCursorParent(UIElement parentUILement)
		{
			foreach(IGripper grip in _Grippers)
				grip.GripperHandler.SetCursorParent(parentUILement);
		}
		
		public void SetHitTestOpacityAllGrippers(double opacity)
		{
			foreach(IGripper iGripper in _Grippers)
				iGripper.HitTestOpacity = opacity;
		}
		
		public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
		{
			foreach(IGripper iGripper in _Grippers)
				iGripper.SetColorScheme(backGroundBrush, textBrush);				
		}
		
		public void SetZoomLevel(Entry zoomEntry)
		{
			foreach(IGripper iGripper in _Grippers)
				iGripper.ZoomLevel = zoomEntry;
		}
		
		public void SetCursorShape(GripperHandler.CursorShapeType cursorShape)
		{
			foreach(IGripper iEdge in _Grippers)
				iEdge.GripperHandler.CursorShape = cursorShape;
		}
		
		/// <summary>
		/// Each gripper's handler is disposed before the list is emptied, leaving the group
		/// reusable but empty.
		/// </summary>
		public void Dispose()
		{
			foreach(IGripper iEdge in _Grippers)			
				iEdge.Dispose();
			
			_Grippers.Clear();
		}
	}
	
}
