/*
 * Keeps the selected row of tool results in step with the sensor, builds detail view models whose
 * text follows live data values, and drives annotation highlights for the item picked inside a
 * row. Selection goes from SelectedToolResult to SelectedToolIndex, whose setter clamps the index,
 * clears the new row's item selection and publishes SelectedToolChangedEvent with that row's tool.
 * The detail builders subscribe to PropertyChanged on data values and rewrite text fields on the
 * ToolResult they were given. ToolDataGridSelectedItemChangedEvent and HighlightAToolResult turn a
 * chosen blob, blemish edge, edge, object, match or barcode into highlight calls. Dispose detaches
 * handlers, disposes data values and tool results, and clears the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;


using Microsoft.Practices.Prism.PubSubEvents;

using BelveTor.Services;
using BelveTor.Model;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Languages;
using BelveTor.ViewModel;
using BelveTor.Common;
using BelveTor.Common.Extensions;
using BelveTor.Events;
using BelveTor.Common.WeakEvents;

using BelveTor.Converters;


namespace BelveTor.Results.ViewModel
{
	/// <summary>
	/// ViewModel for dockable window displaying results from each of the inspection tools
	/// </summary>
	public partial class ToolResultsViewModel : ViewModelBase
	{
		public static int Count = 0;

		#region Public Properties

		/// <summary>
		/// Changing the collection also raises SelectedToolResult and SelectedToolIndex, because
		/// both are read through the collection; the stored index is kept and now points into the
		/// new collection.
		/// </summary>
		public ObservableCollection<ToolResult> ToolResults
		{
			get { return _ToolResults; }
			set
			{
				// This is a reference comparison, so assigning the same instance again raises
				// nothing, and adding or removing rows does not refresh the selection through this
				// setter.
				if (value != _ToolResults)
				{
					_ToolResults = value;
					NotifyPropertyChanged("ToolResults");                    
					NotifyPropertyChanged("SelectedToolResult");
					NotifyPropertyChanged("SelectedToolIndex");
				}
			}
		}

		/// <summary>
		/// The value of getting and setting selected tool result in the datagrid 
		/// </summary>
		public ToolResult SelectedToolResult
		{
			get
			{
				// ElementAtOrDefault gives null for an index past the end. The index getter
				// returns Count in that case, so with 3 rows and a stored index of 5 the index is
				// 3 and the result is null; an empty collection gives index 0 and also null.
				ToolResult retVal = ToolResults.ElementAtOrDefault(SelectedToolIndex);
				return retVal;
			}
			set
			{
				// IndexOf gives -1 for null or a row that is not in the collection, and the index
				// setter turns -1 into 0, so such a value selects the first row.
				SelectedToolIndex = ToolResults.IndexOf(value);
			}
		}

		public string OmittedString
		{
			get { return ViewModelBase._OmittedString ; }
		}

		/// <summary>
		/// A literal language resource holding the shared omitted text, created once and shared by
		/// every instance.
		/// </summary>
		private static readonly ILanguageResource OmittedStringLang = LanguageResource.CreateLiteral(_OmittedString);

		#endregion

		#region ToolResult Row Selection List

		/// <summary>
		/// Indicate the index of selected tool's ToolResult in the collection
		/// </summary>
		public int SelectedToolIndex
		{
			get
			{
				// An out-of-range stored index reads as Count, one past the last row, which
				// SelectedToolResult maps to null; the backing field itself is not changed.
				if (_SelectedToolIndex >= ToolResults.Count)
					return ToolResults.Count;
				else
					return _SelectedToolIndex;
			}

			set
			{
				// While the sensor's inspection is auto exposing, a new index is ignored and no
				// change notification is raised.
				if (_sensorContext.SensorController != null)
				{
					var sensorController = _sensorContext.SensorController;
					var sensor = sensorController.Sensor;
					if (sensor != null && sensor.Inspection != null)
						if (sensor.Inspection.IsAutoExposing)
							return;
				}

				// Negative values, such as the -1 from IndexOf, are clamped to 0.
				if (value < 0) value = 0;
				// The block below runs only when Set reports that the stored index changed.
				if (Set(() => SelectedToolIndex, ref _SelectedToolIndex, value))
				{
					NotifyPropertyChanged("SelectedToolResult");
					// The row is read after the notification; it is null when the index points
					// past the end, and then the published tool is null too.
					var selectedToolResult = SelectedToolResult;
					// Clears the item selection inside the newly selected row before other
					// listeners learn about the new tool.
					ResetSelectedIndex();
					var tool = selectedToolResult == null ? null : selectedToolResult.Tool;
					_sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Publish(tool);
				}
			}
		}

		#endregion

		#region Constructor Helper

		#region ToolResult Details

		/// <summary>
		/// Create a circle detect result view model
		/// </summary>
		private void CreateCircleDetect(ToolResult tr, Tool t)
		{

			// Shown until the first result arrives from the sensor.
			tr.Result = LanguageResource.Create(TextKey.Result_WAIT_FOR_TRIGGER, "Waiting For Trigger...");
			tr.CircleDetectDetails = new CircleDetectDetails();
			var centerlist = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.Center") as EdgeListValue;
			tr.CircleDetectDetails.Center = new MatchLocation();
			// Both coordinates start as the omitted text, so the row shows something before the
			// first ActualValue.
			tr.CircleDetectDetails.Center.X = tr.CircleDetectDetails.Center.Y = _OmittedString;
			// GUI_UNIT_LENGTH is also assigned from the min and max radius point lists below; at
			// creation the max radius point list's units win, and later any of the three lists'
			// UnitsTextKey change overwrites it.
			tr.CircleDetectDetails.GUI_UNIT_LENGTH = centerlist.UnitsTextKey;
			// A direct subscription: the handler captures tr and centerlist and lives as long as
			// centerlist's event holds it.
			centerlist.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					// Only the first point of the list is shown; an empty list leaves the previous
					// coordinates in place.
					if (centerlist.ActualValue.Count > 0)
					{
						tr.CircleDetectDetails.Center.X = (centerlist.ActualValue[0].locationInImageCoordsX).ToStringForDisplay(GroupSeparator.None, Precision);
						tr.CircleDetectDetails.Center.Y = (centerlist.ActualValue[0].locationInImageCoordsY).ToStringForDisplay(GroupSeparator.None, Precision);
					}
				}              
				else if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.Center.X = tr.CircleDetectDetails.Center.Y = _OmittedString;
				}
				else if (e.PropertyName == "IsResultDisabled")
				{
					// Only the disabled flag of the location is updated; the text is left as it
					// is.
					tr.CircleDetectDetails.Center.IsResultDisabled = (s as EdgeListValue).IsResultDisabled; ;
				}
				else if (e.PropertyName == "UnitsTextKey")
				{
					tr.CircleDetectDetails.GUI_UNIT_LENGTH = centerlist.UnitsTextKey;
				}

				// Runs after every property change of centerlist, including names not handled
				// above. For X "12.3" and Y "45.6" the result reads "(12.3 , 45.6)"; after
				// IsResultOmitted both parts are the omitted text.
				tr.Result = LanguageResource.CreateLiteral(String.Format("({0} , {1})", tr.CircleDetectDetails.Center.X, tr.CircleDetectDetails.Center.Y));
			};

			tr.CircleDetectDetails.Radius = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.Radius") as FloatValue;
			// A weak subscription owned by this view model; the handler ignores the owner argument
			// and writes through the captured tr.
			tr.CircleDetectDetails.Radius.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					// Any IsResultOmitted notification sets the omitted text without reading the
					// flag; the next ActualValue change writes a number again.
					tr.CircleDetectDetails.RadiusText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.RadiusText = ((s as FloatValue).ActualValue).ToStringForDisplayCompact(Precision);
				}
			});
			// Same pattern as the radius: omitted text on IsResultOmitted, compact formatted
			// number on ActualValue.
			tr.CircleDetectDetails.Circumference = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.Circumference") as FloatValue;
			tr.CircleDetectDetails.Circumference.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted") {
					tr.CircleDetectDetails.CircumferenceText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
                        tr.CircleDetectDetails.CircumferenceText = ((s as FloatValue).ActualValue).ToStringForDisplayCompact(Precision);
				}
			});
			// Same pattern as the radius, feeding MinRadiusText.
			tr.CircleDetectDetails.MinRadius = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.MinRadius") as FloatValue;
			tr.CircleDetectDetails.MinRadius.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.MinRadiusText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.MinRadiusText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			// The min radius point follows the center's pattern but its handler does not rebuild
			// tr.Result.
			var minradiuspointlist = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.MinRadiusPoint") as EdgeListValue;
			tr.CircleDetectDetails.MinRadiusPoint = new MatchLocation();
			tr.CircleDetectDetails.MinRadiusPoint.X = tr.CircleDetectDetails.MinRadiusPoint.Y = _OmittedString;
			tr.CircleDetectDetails.GUI_UNIT_LENGTH = minradiuspointlist.UnitsTextKey;
			minradiuspointlist.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					if (minradiuspointlist.ActualValue.Count > 0)
					{
						tr.CircleDetectDetails.MinRadiusPoint.X = (minradiuspointlist.ActualValue[0].locationInImageCoordsX).ToStringForDisplay(GroupSeparator.None, Precision);
						tr.CircleDetectDetails.MinRadiusPoint.Y = (minradiuspointlist.ActualValue[0].locationInImageCoordsY).ToStringForDisplay(GroupSeparator.None, Precision);
					}
				}
				else
				{
					if (e.PropertyName == "IsResultOmitted")
					{
						tr.CircleDetectDetails.MinRadiusPoint.X = tr.CircleDetectDetails.MinRadiusPoint.Y = _OmittedString;
					}
					else if (e.PropertyName == "IsResultDisabled")
					{
						tr.CircleDetectDetails.MinRadiusPoint.IsResultDisabled = (s as EdgeListValue).IsResultDisabled;
					}   
					else if (e.PropertyName == "UnitsTextKey")
					{
						tr.CircleDetectDetails.GUI_UNIT_LENGTH = minradiuspointlist.UnitsTextKey;
					}
				}
			};
			// Same pattern as the radius, feeding MaxRadiusText.
			tr.CircleDetectDetails.MaxRadius = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.MaxRadius") as FloatValue;
			tr.CircleDetectDetails.MaxRadius.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.MaxRadiusText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.MaxRadiusText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			// Same pattern as the min radius point, for the max radius point.
			var maxradiuspointlist = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.MaxRadiusPoint") as EdgeListValue;
			tr.CircleDetectDetails.MaxRadiusPoint = new MatchLocation();
			tr.CircleDetectDetails.MaxRadiusPoint.X = tr.CircleDetectDetails.MaxRadiusPoint.Y = _OmittedString;
			tr.CircleDetectDetails.GUI_UNIT_LENGTH = maxradiuspointlist.UnitsTextKey;
			maxradiuspointlist.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					if (maxradiuspointlist.ActualValue.Count > 0)
					{
						tr.CircleDetectDetails.MaxRadiusPoint.X = (maxradiuspointlist.ActualValue[0].locationInImageCoordsX).ToStringForDisplay(GroupSeparator.None, Precision);
						tr.CircleDetectDetails.MaxRadiusPoint.Y = (maxradiuspointlist.ActualValue[0].locationInImageCoordsY).ToStringForDisplay(GroupSeparator.None, Precision);
					}
				}
				else
				{
					if (e.PropertyName == "IsResultOmitted")
					{
						tr.CircleDetectDetails.MaxRadiusPoint.X = tr.CircleDetectDetails.MaxRadiusPoint.Y = _OmittedString;
					}
					else if (e.PropertyName == "IsResultDisabled")
					{
						tr.CircleDetectDetails.MaxRadiusPoint.IsResultDisabled = (s as EdgeListValue).IsResultDisabled;
					}
					else if (e.PropertyName == "UnitsTextKey")
					{
						tr.CircleDetectDetails.GUI_UNIT_LENGTH = maxradiuspointlist.UnitsTextKey;
					}
				}
			};
			// The remaining float results, average error and the arc values, each keep their own
			// text field in step with the same two property names.
			tr.CircleDetectDetails.AverageError = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.AverageError") as FloatValue;
			tr.CircleDetectDetails.AverageError.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.AverageErrorText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.AverageErrorText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			tr.CircleDetectDetails.ArcLength = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.ArcLength") as FloatValue;
			tr.CircleDetectDetails.ArcLength.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.ArcLengthText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.ArcLengthText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			tr.CircleDetectDetails.ArcAngle = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.ArcAngle") as FloatValue;
			tr.CircleDetectDetails.ArcAngle.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.ArcAngleText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.ArcAngleText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			tr.CircleDetectDetails.ArcStart = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.ArcStart") as FloatValue;
			tr.CircleDetectDetails.ArcStart.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.ArcStartText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.ArcStartText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			tr.CircleDetectDetails.ArcEnd = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.ArcEnd") as FloatValue;        
			tr.CircleDetectDetails.ArcEnd.PropertyChangedWeakSubscribe(this, (trvm, s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
					tr.CircleDetectDetails.ArcEndText = _OmittedString;
				}
				else
				{
					if (e.PropertyName == "ActualValue")
						tr.CircleDetectDetails.ArcEndText = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
				}
			});
			// Read from the base tool results path, so the clipped flag comes from the common tool
			// data rather than from circle detect values.
			var annotationclipped = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.AnnotationClipped") as BooleanValue;
			annotationclipped.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					tr.IsClipped = (s as BooleanValue).ActualValue;
				}
			};

			// The iteration limit flag is copied to IsInconclusiveCD each time its ActualValue
			// changes.
			var iterationLimit = t.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.IterationLimit") as BooleanValue;
			iterationLimit.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					tr.IsInconclusiveCD = (s as BooleanValue).ActualValue;
				}
			};
		}

		/// <summary>
		/// Create an unspecified tool result ViewModel.
		/// </summary>
		private void CreateUnspecified( ToolResult tr, Tool t)
		{
			// Shown until the first tool status arrives.
			tr.Result = LanguageResource.Create(TextKey.Result_WAIT_FOR_TRIGGER, "Waiting For Trigger...");

			var toolstatus = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.ToolStatus") as EnumerationValue;
			toolstatus.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					// The status's TextKeyName is parsed case-insensitively into a TextKey;
					// Enum.Parse throws ArgumentException when no member has that name.
					TextKey textKey = (TextKey)Enum.Parse(typeof(TextKey), (s as EnumerationValue).ActualValue.TextKeyName, true);
					tr.Result = LanguageResource.CreateLiteral(LanguageConverter.ConvertTextKey(textKey));
				}
			};

			// The details object is created after the subscription; the handler only touches
			// tr.Result, so the order does not matter to it.
			tr.UnspecifiedDetails = new UnspecifiedDetails();
		}

		#endregion

		#endregion        

		#region Other Tools

		/// <summary>
		/// Dispatches on the name of the changed property from a details object; -1 means no item
		/// is selected.
		/// </summary>
		private void ToolDataGridSelectedItemChangedEvent(object sender, PropertyChangedEventArgs e)
		{            
			int selecteditem = -1;
			switch (e.PropertyName)
			{
				// For blobs the previous blob is drawn again with a null brush, which removes its
				// highlight, and the new one is drawn orange; the return skips
				// HighlightAnnotation.
				case "SelectedBlob":
					selecteditem = SelectedToolResult.BlobDetails.SelectedBlob;
					if (-1 != selecteditem)
					{
						int previousselecteditem = SelectedToolResult.BlobDetails.PreviousSelectedItem;
						if(-1 != previousselecteditem)
						{
							HighlightABlob(previousselecteditem, null);
						}
						HighlightABlob(selecteditem, new System.Windows.Media.SolidColorBrush(Colors.Orange));
					}
					return;
				// For blemishes the previous highlight is cleared with a start of 0, a count of -1
				// and a null brush before the new edge is drawn; nothing happens without a sensor.
				case "SelectedBlemishEdge":
					selecteditem = SelectedToolResult.BlemishDetails.SelectedBlemishEdge;
					var sensor = _sensorContext.InspectionNotifier.Sensor;
					if (-1 != selecteditem && null != sensor)
					{
						if(-1 != SelectedToolResult.BlemishDetails.PreviousSelectedItem)
						{
							sensor.Inspection.UpdateSinglePixelAnnotationImage(SelectedToolResult.Tool, 0, -1, null, -1);
						}
						HighlightABlemish(selecteditem, sensor);
					}
					return;
				// Edge and object selections fire the highlight event and then also reach
				// HighlightAnnotation below.
				case "SelectedEdge":
					selecteditem = SelectedToolResult.EdgeDetails.SelectedEdge;
					FireHighlightAToolResultEvent();
					break;
				case "SelectedObjectWidth":
					selecteditem = SelectedToolResult.ObjectDetails.SelectedObjectWidth;
					FireHighlightAToolResultEvent();
					break;
				case "SelectedMatchItem":
					selecteditem = SelectedToolResult.MatchDetails.SelectedMatchItem;
					break;
				case "SelectedBarcode":
					selecteditem = SelectedToolResult.BarcodeDetails.SelectedBarcode;
					break;
			}
			// Reached for edge, object, match and barcode selections, and also for any other
			// property name, where selecteditem stays -1.
			SelectedToolResult.HighlightAnnotation(selecteditem);
		}

		/// <summary>
		/// Highlight an indexed blob in the Blob Graph
		/// </summary>
		/// <param name="index">index into the data-items collection of Blobs</param>
		/// <param name="brush">the brush to select; null implies unhighlight</param>
		private void HighlightABlob(int index, SolidColorBrush brush)
		{
			// ElementAt throws ArgumentOutOfRangeException when index is outside AreaBlobs.
			var blob = SelectedToolResult.BlobDetails.AreaBlobs.ElementAt(index);
			// The blob's streak start and count select the run of pixels to repaint in the
			// annotation image.
			var streakStartIndex = (int)blob.StreakStartIndex;
			var streakCount = (int)blob.StreakCount;

			Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
			// Without a sensor there is no image to update and the call does nothing.
			if (sensor != null)
			{
				sensor.Inspection.UpdateSinglePixelAnnotationImage(SelectedToolResult.Tool, streakStartIndex, streakCount, brush, 10);
			}
		}

		private void HighlightABlemish(int index, Sensor sensor)
		{
			double length;
			// EdgeLengths holds text, parsed with the current culture; text that does not parse
			// skips the highlight.
			if (Double.TryParse(SelectedToolResult.BlemishDetails.EdgeLengths.ElementAt(index).Length, out length))
			{
				int edgestart = SelectedToolResult.BlemishDetails.GetEdgeStartPoint(index);
				// The length is truncated by the int cast, so "12.7" paints 12 pixels from the
				// edge start.
				sensor.Inspection.UpdateSinglePixelAnnotationImage(SelectedToolResult.Tool, edgestart, (int)length, new SolidColorBrush(Colors.Orange), -1);
			}
		}

		/// <summary>
		/// Highlight a tool result.
		/// </summary>
		public void HighlightAToolResult()
		{
			// Redraws the highlight for the row's current item, choosing by the tool's type
			// string. Unlike the property handler it does not clear a previous highlight, and it
			// calls HighlightAnnotation only when an item is selected, while Edge and Object fire
			// the event even with -1.
			if (SelectedToolResult != null && SelectedToolResult.Tool != null)
			{
				string toolstring = SelectedToolResult.Tool.ToolTypeString;
				int selecteditem = -1;
				if ("Blob" == toolstring)
				{
					selecteditem = SelectedToolResult.BlobDetails.SelectedBlob;
					if (-1 != selecteditem)
						HighlightABlob(selecteditem, new System.Windows.Media.SolidColorBrush(Colors.Orange));
					return;
				}
				if ("Blemish" == toolstring)
				{
					selecteditem = SelectedToolResult.BlemishDetails.SelectedBlemishEdge;
					var sensor = _sensorContext.InspectionNotifier.Sensor;
					if (-1 != selecteditem && null != sensor)
						HighlightABlemish(selecteditem, sensor);

					return;
				}
				if ("Edge" == toolstring)
				{
					selecteditem = SelectedToolResult.EdgeDetails.SelectedEdge;
					FireHighlightAToolResultEvent();
				}
				else if ("Object" == toolstring)
				{
					selecteditem = SelectedToolResult.ObjectDetails.SelectedObjectWidth;
					FireHighlightAToolResultEvent();
				}
				else if ("Match" == toolstring)
					selecteditem = SelectedToolResult.MatchDetails.SelectedMatchItem;
				else if ("Barcode" == toolstring)
					selecteditem = SelectedToolResult.BarcodeDetails.SelectedBarcode;

				if (-1 != selecteditem)
					SelectedToolResult.HighlightAnnotation(selecteditem);
			}
		}

		/// <summary>
		/// Reset SelectedIndex
		/// </summary>
		void ResetSelectedIndex()
		{
			// Sets the item selection of the selected row back to -1 for Blemish, Blob, Edge,
			// Object and Match; Barcode and other tool types keep theirs.
			if (SelectedToolResult != null && SelectedToolResult.Tool != null)
			{
				string toolstring = SelectedToolResult.Tool.ToolTypeString;
				
				if ("Blemish" == toolstring)
				{
					SelectedToolResult.BlemishDetails.SelectedBlemishEdge = -1;
					return;
				}
				if ("Blob" == toolstring)
				{
					SelectedToolResult.BlobDetails.SelectedBlob = -1;
					return;
				}
				if ("Edge" == toolstring)
				{
					SelectedToolResult.EdgeDetails.SelectedEdge = -1;
				}
				else if ("Object" == toolstring)
				{
					SelectedToolResult.ObjectDetails.SelectedObjectWidth = -1;
				}
				else if ("Match" == toolstring)
					SelectedToolResult.MatchDetails.SelectedMatchItem = -1;
			}
		}

		#endregion

		/// <summary>
		/// Detaches the two CRC handlers, disposes the sensor's inspection data values listed here
		/// and unsubscribes the stored event tokens.
		/// </summary>
		private void DisposeInspectionDataValue()
		{
			var sensor = _sensorContext.InspectionNotifier.Sensor;
			if (null != sensor)
			{
				var sdv = sensor.Inspection.GlobalCRCValue;
				if (null != sdv)
				{
					sdv.PropertyChanged -= GlobalCRCValue_PropertyChanged;
				}

				var sdv2 = sensor.Inspection.InspectionCRCValue;
				if (null != sdv2)
					sdv2.PropertyChanged -= InspectionCRCValue_PropertyChanged;

				sensor.GetDataValue("Sensor.Inspection.Results.Status").Dispose();
				sensor.GetDataValue("Sensor.Inspection.Results.ExecutionTime").Dispose();
				sensor.GetDataValue("Sensor.Inspection.History.Totals.Passed").Dispose();
				sensor.GetDataValue("Sensor.Inspection.History.Totals.Failed").Dispose();
				sensor.GetDataValue("Sensor.Inspection.Inputs.Name").Dispose();
				sensor.GetDataValue("Sensor.Inspection.Inputs.Number").Dispose();
				sensor.GetDataValue("Sensor.Inspection.Results.FrameNumber").Dispose();
				sensor.GetDataValue("Sensor.Inspection.History.ExecutionTimes").Dispose();
			}


			// The event unsubscriptions run even when there is no sensor.
			_sensorContext.EventAggregator.GetEvent<InspectionLoadedEvent>().Unsubscribe(_TokenInspectionLoadedEvent);
			_sensorContext.EventAggregator.GetEvent<InspectionLoadedEvent>().Unsubscribe(_TokenInspectionModifiedEvent);
			_sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Unsubscribe(_TokenSelectedToolChangedEvent);
		}

		/// <summary>
		/// dispose the resources
		/// </summary>
		public override void Dispose()
		{
			// Order of teardown: scaled unit details, inspection data values and subscriptions,
			// every tool result, then inspection details.
			_ScaledUnitDetails?.Dispose();
            
			DisposeInspectionDataValue();

			// Each row is disposed before the collection is cleared, since Clear only removes
			// them.
			for (int i = 0; i < _ToolResults.Count; ++i)
		       _ToolResults[i].Dispose();
			_ToolResults.Clear();
			if (null != _InspectionDetails)
				_InspectionDetails.Dispose();
		}
		~ToolResultsViewModel()
		{
			// The finalizer only records its name in DisposedObjectsTest; it runs on the garbage
			// collector's thread and does not call Dispose.
			DisposedObjectsTest.Add("~ToolResultsViewModel");
		}
	}
}
