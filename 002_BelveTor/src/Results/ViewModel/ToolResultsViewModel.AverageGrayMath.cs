/*
 * Keeps tool-result display objects in step with live sensor data values by subscribing to each
 * value's PropertyChanged event and turning new numbers into display text. The blob handlers fill
 * a two-row collection: index 0 takes the lower bound of each range and index 1 takes the upper
 * bound. The average gray handlers set the headline result and a standard deviation detail. The
 * math handlers keep the integer, float and boolean texts current, and they recompute the headline
 * through GetMathResult when a result, the operator or the tool status changes. Values flagged as
 * omitted show the shared omitted text.
 */
using System;
using System.Collections.ObjectModel;
using log4net;
using OxyPlot;
using OxyPlot.Axes;

using BelveTor.Common.Extensions;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
	public partial class ToolResultsViewModel : ViewModelBase
	{
		#region method definitions

		/// <summary>
		/// Binds every blob range value to the same pair of rows in collection. Only the area
		/// handler creates the rows, so every other handler assumes rows 0 and 1 already exist when
		/// it fires. That holds once the area value has raised any notification, or if the caller
		/// filled the collection beforehand.
		/// </summary>
		private void AddAreaBlobRange(Tool t, ObservableCollection<AreaBlob> collection)
		{
			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Area")).PropertyChanged
				+= (s, e) =>
				{
					// The rows are created on the first notification of any kind, not only
					// ActualValue, so the omitted branch below also finds both rows. Each row's Id
					// is the localized Minimum or Maximum text.
					if (collection.Count == 0)
					{
						collection.Add(new AreaBlob(transformSettings) {Id = string.Format("{0}", TextKey.Common_Minimum.ConvertTextKey())});
						collection.Add(new AreaBlob(transformSettings) {Id = string.Format("{0}", TextKey.Common_Maximum.ConvertTextKey())});
					}
					// Lower goes to the minimum row and Upper to the maximum row, both formatted
					// with a group separator and the view model's Precision.
					if (e.PropertyName == "ActualValue")
					{
						collection[0].PixelArea = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].PixelArea = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
					else if (e.PropertyName == "IsResultOmitted")
					{
						// This omitted notice from the area value is the only one handled here. It
						// blanks area, perimeter, compactness, both axis lengths, angle,
						// eccentricity and both radius bounds. Centroid, radius centre positions
						// and bounding box fields keep their last values.
						collection[0].PixelArea =
							collection[1].PixelArea =
							collection[0].Perimeter =
							collection[1].Perimeter =
							collection[0].Compactness =
							collection[1].Compactness =
							collection[0].MajorAxisLength =
							 collection[1].MajorAxisLength =
							  collection[0].MinorAxisLength =
							   collection[1].MinorAxisLength =
								collection[0].MajorAxisAngle =
								 collection[1].MajorAxisAngle =
								  collection[0].Eccentricity =
								   collection[1].Eccentricity =
									collection[0].RadiusRangeUpper =
									 collection[1].RadiusRangeUpper =
									  collection[0].RadiusRangeLower =
									   collection[1].RadiusRangeLower =
										_OmittedString;
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Perimeter")).PropertyChanged +=
				(s, e) =>
				{
					// Like the handlers that follow, this relies on the rows created by the area
					// handler and ignores every property other than ActualValue.
					if (e.PropertyName == "ActualValue")
					{
						collection[0].Perimeter = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].Perimeter = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Compactness")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].Compactness = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].Compactness = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.MajorAxisLength")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].MajorAxisLength = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].MajorAxisLength = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.MinorAxisLength")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].MinorAxisLength = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].MinorAxisLength = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.MajorAxisAngle")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].MajorAxisAngle = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].MajorAxisAngle = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Eccentricity")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].Eccentricity = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].Eccentricity = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].CentroidX = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].CentroidX = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.Y")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].CentroidY = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].CentroidY = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Radius.Min")).PropertyChanged
				+= (s, e) =>
				{
					// Radius.Min fills RadiusRangeLower and Radius.Max fills RadiusRangeUpper.
					// Within each value, the minimum row still gets Lower and the maximum row
					// still gets Upper.
					if (e.PropertyName == "ActualValue")
					{
						collection[0].RadiusRangeLower = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].RadiusRangeLower = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Radius.Max")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].RadiusRangeUpper = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
						collection[1].RadiusRangeUpper = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.X")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						// The radius centre positions use plain ToString, so they skip the group
						// separator and Precision formatting applied to the other fields.
						collection[0].MinimumRadiusCenterX = ((FloatRangeValue) s).ActualValue.Lower.ToString();
						collection[1].MinimumRadiusCenterX = ((FloatRangeValue) s).ActualValue.Upper.ToString();
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.Y")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].MinimumRadiusCenterY = ((FloatRangeValue) s).ActualValue.Lower.ToString();
						collection[1].MinimumRadiusCenterY = ((FloatRangeValue) s).ActualValue.Upper.ToString();
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.X")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].MaximumRadiusCenterX = ((FloatRangeValue) s).ActualValue.Lower.ToString();
						collection[1].MaximumRadiusCenterX = ((FloatRangeValue) s).ActualValue.Upper.ToString();
					}
				};

			((FloatRangeValue) t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.Y")).PropertyChanged
				+= (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						collection[0].MaximumRadiusCenterY = ((FloatRangeValue) s).ActualValue.Lower.ToString();
						collection[1].MaximumRadiusCenterY = ((FloatRangeValue) s).ActualValue.Upper.ToString();
					}
				};
			// The four bounding box values are only looked up and subscribed when the sensor's
			// feature flags report support. Otherwise nothing here ever writes the bounding box
			// fields.
			if (_sensorContext.InspectionNotifier.FeatureFlags.SupportsFeatureBlobBoundingBoxPositions)
			{
				((FloatRangeValue)
					t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.TopLeftBoundingBoxPosition.X")).PropertyChanged
					+= (s, e) =>
					{
						if (e.PropertyName == "ActualValue")
						{
							collection[0].BoundingBoxLeftX = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
							collection[1].BoundingBoxLeftX = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
						}
					};
				((FloatRangeValue)
					t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.TopLeftBoundingBoxPosition.Y")).PropertyChanged
					+= (s, e) =>
					{
						if (e.PropertyName == "ActualValue")
						{
							// Within the bounding box, the Y coordinates use plain ToString while
							// the X coordinates use display formatting.
							collection[0].BoundingBoxTopY = ((FloatRangeValue) s).ActualValue.Lower.ToString();
							collection[1].BoundingBoxTopY = ((FloatRangeValue) s).ActualValue.Upper.ToString();
						}
					};

				((FloatRangeValue)
					t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.BottomRightBoundingBoxPosition.X")).PropertyChanged
					+= (s, e) =>
					{
						if (e.PropertyName == "ActualValue")
						{
							collection[0].BoundingBoxRightX = ((FloatRangeValue) s).ActualValue.Lower.ToStringForDisplay(GroupSeparator.Yes, Precision);
							collection[1].BoundingBoxRightX = ((FloatRangeValue) s).ActualValue.Upper.ToStringForDisplay(GroupSeparator.Yes, Precision);
						}
					};
				((FloatRangeValue)
					t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.BottomRightBoundingBoxPosition.Y")).PropertyChanged
					+= (s, e) =>
					{
						if (e.PropertyName == "ActualValue")
						{
							collection[0].BoundingBoxBottomY = ((FloatRangeValue) s).ActualValue.Lower.ToString();
							collection[1].BoundingBoxBottomY = ((FloatRangeValue) s).ActualValue.Upper.ToString();
						}
					};
			}
		}

		/// <summary>
		/// Average gray shows the waiting text until the first notification arrives, because the
		/// current value is not read at setup.
		/// </summary>
		private void CreateAverageGray(ToolResult tr, Tool t)
		{
			tr.Result = LanguageResource.Create(TextKey.Results_Waiting_For_Trigger, "Waiting For Trigger...");

			((FloatValue) t.GetDataValue("Sensor.Inspection.Tools.AverageGray.Results.Average")).PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
					tr.Result = OmittedStringLang;
				else if (e.PropertyName == "ActualValue")
					tr.Result = LanguageResource.CreateLiteral(((FloatValue) s).ActualValue.ToStringForDisplay(GroupSeparator.Yes, Precision));
			};

			// The details object must exist before the standard deviation handler runs, since that
			// handler writes into tr.AverageGrayDetails at event time.
			tr.AverageGrayDetails = new AverageGrayDetails();
			((FloatValue) t.GetDataValue("Sensor.Inspection.Tools.AverageGray.Results.StandardDeviation")).PropertyChanged +=
				(s, e) =>
				{
					if (e.PropertyName == "IsResultOmitted")
						tr.AverageGrayDetails.StandardDeviation = _OmittedString;
					else if (e.PropertyName == "ActualValue")
						tr.AverageGrayDetails.StandardDeviation = ((FloatValue) s).ActualValue.ToStringForDisplay(GroupSeparator.Yes, Precision);
				};
		}

		/// <summary>
		/// Each math data value is optional: a value is only subscribed and seeded when the cast
		/// succeeds. After all the bindings are made, the headline is computed once so it reflects
		/// whatever state is already present.
		/// </summary>
		private void CreateMath(ToolResult tr, Tool t)
		{
			tr.Result = LanguageResource.Create(TextKey.Results_Waiting_For_Trigger, "Waiting For Trigger...");

			tr.MathDetails = new MathDetails();
			// The as cast yields null when the data value is not an Integer32Value, and the whole
			// integer block is then skipped.
			tr.MathDetails.ResultInt = t.GetDataValue("Sensor.Inspection.Tools.Math.Results.Calculated.Integer") as Integer32Value;
			if (tr.MathDetails.ResultInt != null)
			{
				tr.MathDetails.ResultInt.PropertyChanged += (s, e) =>
				{
					// Integer changes update only IntResult and never tr.Result, because
					// GetMathResult does not read the integer value.
					if (e.PropertyName == "ActualValue")
						tr.MathDetails.IntResult = ((Integer32Value) s).ActualValue.ToString();
					else if (e.PropertyName == "IsResultOmitted")
						tr.MathDetails.IntResult = _OmittedString;
				};

				// Seeding after subscribing shows the value held before the first event instead of
				// an empty text.
				if (tr.MathDetails.ResultInt.IsResultOmitted)
					tr.MathDetails.IntResult = _OmittedString;
				else
					tr.MathDetails.IntResult = tr.MathDetails.ResultInt.ActualValue.ToString();
			}

			tr.MathDetails.ResultFloat = t.GetDataValue("Sensor.Inspection.Tools.Math.Results.Calculated.Single") as FloatValue;
			if (tr.MathDetails.ResultFloat != null)
			{
				tr.MathDetails.ResultFloat.PropertyChanged += (s, e) =>
				{
					// A new float value also recomputes the headline, since the float is
					// GetMathResult's fallback output. An omitted notice changes only FloatResult.
					if (e.PropertyName == "ActualValue")
					{
						tr.MathDetails.FloatResult = ((FloatValue) s).ActualValue.ToStringForDisplay(GroupSeparator.Yes, Precision);
						tr.Result = GetMathResult(tr.MathDetails);
					}
					else if (e.PropertyName == "IsResultOmitted")
						tr.MathDetails.FloatResult = _OmittedString;
				};

				if (tr.MathDetails.ResultFloat.IsResultOmitted)
					tr.MathDetails.FloatResult = _OmittedString;
				else
					tr.MathDetails.FloatResult = tr.MathDetails.ResultFloat.ActualValue.ToStringForDisplay(GroupSeparator.Yes, Precision);
			}

			tr.MathDetails.ResultBool = t.GetDataValue("Sensor.Inspection.Tools.Math.Results.Calculated.Bool") as BooleanValue;

			if (tr.MathDetails.ResultBool != null)
			{
				tr.MathDetails.ResultBool.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
					{
						// BoolResult uses the localized True and False texts.
						tr.MathDetails.BoolResult = ((BooleanValue) s).ActualValue ? LanguageResource.Create(TextKey.Common_True, "True") :
							LanguageResource.Create(TextKey.Common_False, "False");
						tr.Result = GetMathResult(tr.MathDetails);
					}
					else if (e.PropertyName == "IsResultOmitted")
						tr.MathDetails.BoolResult = OmittedStringLang;
				};

				if (tr.MathDetails.ResultBool.IsResultOmitted)
					tr.MathDetails.BoolResult = OmittedStringLang;
				else
					tr.MathDetails.BoolResult = tr.MathDetails.ResultBool.ActualValue
						? LanguageResource.Create(TextKey.Common_True, "True")
						: LanguageResource.Create(TextKey.Common_False, "False");
			}

			// The operator type and the dual operator decide whether GetMathResult shows the
			// boolean or the float, so a change to either recomputes the headline.
			tr.MathDetails.OperatorType = t.GetDataValue("Sensor.Inspection.Tools.Math.Inputs.Operator.Type") as EnumerationValue;
			if (tr.MathDetails.OperatorType != null)
			{
				tr.MathDetails.OperatorType.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
						tr.Result = GetMathResult(tr.MathDetails);
				};
			}

			tr.MathDetails.OperatorDual =
				t.GetDataValue("Sensor.Inspection.Tools.Math.Inputs.Operator.Value.Dual") as EnumerationValue;
			if (tr.MathDetails.OperatorDual != null)
			{
				tr.MathDetails.OperatorDual.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
						tr.Result = GetMathResult(tr.MathDetails);
				};
			}

			// The math-specific status path is tried first, and the base tool status path is the
			// fallback when that lookup does not give an EnumerationValue.
			tr.MathDetails.ToolStatus = t.GetDataValue("Sensor.Inspection.Tools.Math.Results.ToolStatus") as EnumerationValue;
			if (tr.MathDetails.ToolStatus == null)
				tr.MathDetails.ToolStatus = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.ToolStatus") as EnumerationValue;

			if (tr.MathDetails.ToolStatus != null)
			{
				tr.MathDetails.ToolStatus.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "ActualValue")
						tr.Result = GetMathResult(tr.MathDetails);
				};
			}

			// For example, when none of the values were found, GetMathResult reaches its last
			// branch with a null float and returns the waiting text.
			tr.Result = GetMathResult(tr.MathDetails);
		}

		/// <summary>
		/// Chooses the headline in priority order: a usable tool status text first, then the
		/// boolean result for one operator combination, then the float result. For example, a
		/// status with NumericID 0 fails the first test. With operator type NumericID 2 and dual
		/// NumericID 9, the boolean is shown; with dual NumericID 8, control falls through to the
		/// float.
		/// </summary>
		private ILanguageResource GetMathResult(MathDetails details)
		{
			// All of these status checks must pass, including a positive NumericID and a non-null
			// TextKeyName, before that name is parsed.
			if (details.ToolStatus != null && details.ToolStatus.IsDataValid && !details.ToolStatus.IsResultDisabled &&
				!details.ToolStatus.IsResultOmitted && details.ToolStatus.ActualValue != null &&
				details.ToolStatus.ActualValue.NumericID > 0 && details.ToolStatus.ActualValue.TextKeyName != null)
			{
				// Enum.Parse matches the name while ignoring case, and it throws if the name is
				// not a TextKey member.
				var textKeyEnum = (TextKey) Enum.Parse(typeof(TextKey), details.ToolStatus.ActualValue.TextKeyName, true);
				return LanguageResource.CreateLiteral(textKeyEnum.ConvertTextKey());
			}
			else if (details.OperatorType != null && details.OperatorType.ActualValue != null &&
				details.OperatorDual != null && details.OperatorDual.ActualValue != null &&
				details.ResultBool != null &&
				details.OperatorType.ActualValue.NumericID == 2 && details.OperatorDual.ActualValue.NumericID > 8)
			{
				// This uses bool.ToString, so the headline reads True or False without the
				// localization applied to BoolResult.
				return LanguageResource.CreateLiteral(details.ResultBool.ActualValue.ToString());
			}
			else
			{
				// Without a float value there is nothing to display, so the waiting text stands
				// in. Otherwise the current float is formatted like the other displayed numbers.
				if (details.ResultFloat == null)
					return LanguageResource.Create(TextKey.Results_Waiting_For_Trigger, "Waiting For Trigger...");
				return LanguageResource.CreateLiteral(details.ResultFloat.ActualValue.ToStringForDisplay(GroupSeparator.Yes, Precision));
			}
		}

		#endregion
	}
}
