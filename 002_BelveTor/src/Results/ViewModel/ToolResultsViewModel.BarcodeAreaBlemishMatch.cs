/*
 * Keeps the result rows for barcode, area, blemish and match tools in step with sensor data
 * values. Each Create method first shows a waiting-for-trigger text, then subscribes lambdas to
 * the tool's data values. Those lambdas rewrite strings and flags on the ToolResult whenever a
 * value raises PropertyChanged. The lambdas close over the ToolResult, so later events keep
 * updating the same row and details objects. The barcode handlers for symbols and for scan-grade
 * format both end in UpdateBarcodeResults, so a change to either one refreshes every barcode row.
 */
using System;
using System.ComponentModel;
using BelveTor.Common;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.Model.Inspections;
using BelveTor.Model.Annotations;
using System.Collections.Concurrent;

namespace BelveTor.Results.ViewModel
{
	public partial class ToolResultsViewModel : ViewModelBase
	{
        /// <summary>
        /// Builds the barcode row. The result column shows the found count, and a BarcodeDetails
        /// holds one row per possible symbol. The subscriptions keep the rows current as symbols or
        /// scan-grade settings change.
        /// </summary>
        private void CreateBarcode(ToolResult tr, Tool tool)
		{
			// Placeholder shown until the count value raises its first event.
			tr.Result = LanguageResource.Create(Languages.TextKey.Inspection_WaitingForTrg, "Waiting For Trigger...");
			DataValue TotalFound = tool.GetDataValue("Sensor.Inspection.Tools.Base.Results.Count");
			// IsResultOmitted shows the omitted text and ActualValue shows the count's string
			// form. Other property names leave the result as it is.
			TotalFound.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "IsResultOmitted")
					{
						tr.Result = OmittedStringLang;
					}
					else if (e.PropertyName == "ActualValue")
					{
						tr.Result = LanguageResource.CreateLiteral(TotalFound.ToString()); 
					}
				};

			// The details object is created before any handler that writes to it is subscribed.
			tr.BarcodeDetails = new BarcodeDetails();

			// Any property change on the details is forwarded to the grid's selected-item handler.
			tr.BarcodeDetails.PropertyChanged += ToolDataGridSelectedItemChangedEvent;
			BCRResultArrayValue symbolsValue = tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Results.Symbols") as BCRResultArrayValue;

		    BooleanValue scanGradeEnabledBooleanValue = tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.ScanGradeEnabled") as BooleanValue;
            // Copies the current setting now, because the handler below only runs on later
            // changes. That handler reacts to every property name, not just ActualValue.
            tr.BarcodeDetails.HasScanGrades = scanGradeEnabledBooleanValue.ActualValue;
		    scanGradeEnabledBooleanValue.PropertyChanged += (s, e) =>
		    {
                tr.BarcodeDetails.HasScanGrades = scanGradeEnabledBooleanValue.ActualValue;
		    };

		    EnumerationValue scanGradeFormatValue = tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.ScanGradeFormat") as EnumerationValue;
			// The lambda passes tool and details along, so the handler can fetch the current
			// symbols value itself when only the format changes.
			scanGradeFormatValue.PropertyChanged += (s, e) => scanGradeFormatValue_PropertyChanged(s, e, tool, tr.BarcodeDetails);

			// Pre-creates MaxArraySize rows with 1-based Ids and omitted text.
			// UpdateBarcodeResults indexes BarcodeData by result slot, so the symbol array must
			// never have more items than there are rows here.
			for (int i = 0; i < BCRResultArrayType.MaxArraySize; i++)
			{
				tr.BarcodeDetails.BarcodeData.Add(new BarcodeData() { Id = i + 1, Symbol = ViewModelBase._OmittedString, Length = ViewModelBase._OmittedString, Data = ViewModelBase._OmittedString, ScanGrade = ViewModelBase._OmittedString });
			}

			// Subscribed after the rows exist, so the first symbols event always finds every slot.
			symbolsValue.PropertyChanged += (s, e) => bcr_PropertyChanged(s, e, tool, tr.BarcodeDetails);
		}
	   

		/// <summary>
		/// Reads the format value fresh on each symbols change, so the newest grade format is
		/// always applied.
		/// </summary>
		void bcr_PropertyChanged(object sender, PropertyChangedEventArgs e, Tool tool, BarcodeDetails details)
		{
			if (e.PropertyName == "ActualValue")
			{
                EnumerationValue scanGradeFormatValue = tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.ScanGradeFormat") as EnumerationValue;
                UpdateBarcodeResults(sender as BCRResultArrayValue, scanGradeFormatValue, details);
			}
		}

		/// <summary>
		/// Mirror of bcr_PropertyChanged: on a format change, re-renders the current symbols with
		/// the new format.
		/// </summary>
		void scanGradeFormatValue_PropertyChanged(object sender, PropertyChangedEventArgs e, Tool tool, BarcodeDetails details)
		{
			if (e.PropertyName == "ActualValue")
			{
                BCRResultArrayValue symbolsValue = tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Results.Symbols") as BCRResultArrayValue;
                UpdateBarcodeResults(symbolsValue, sender as EnumerationValue, details);
			}
		}

        /// <summary>
        /// Walks every result slot. A null item hides its row. A zero-length item shows omitted
        /// text in every column, and any other item fills symbol, data, length and grade. Rows for
        /// non-null items take their visibility from the array value.
        /// </summary>
        void UpdateBarcodeResults(BCRResultArrayValue bcrResultArrayValue, EnumerationValue scanGradeFormatValue, BarcodeDetails details)
        {
            for (int i = 0; i < bcrResultArrayValue.ActualValue.Items.Length; i++)
            {
                if(bcrResultArrayValue.ActualValue.Items[i] != null)
                {
                    if (bcrResultArrayValue.ActualValue.Items[i].Length != 0)
                    {
                        string symbol = details.BarcodeData[i].Symbol;
                        // Maps the item's type code to a display name through the shared barcode
                        // dictionary.
                        BarcodeDictionary.BarcodeTypeDictionary.TryGetValue(bcrResultArrayValue.ActualValue.Items[i].Type, out symbol);
                        
                        details.BarcodeData[i].Symbol = symbol;
                        details.BarcodeData[i].Data = bcrResultArrayValue.ActualValue.Items[i].ToString();
                        details.BarcodeData[i].Length = bcrResultArrayValue.ActualValue.Items[i].Length.ToString();

                        float scanGrade = bcrResultArrayValue.ActualValue.Items[i].ScanGrade;
                        // A grade of -1.0 marks a symbol with no scan grade, so the column shows
                        // omitted text whatever the format.
                        if (scanGrade == -1.0f)
                        {
                            details.BarcodeData[i].ScanGrade = ViewModelBase._OmittedString;
                        }
                        else if (scanGradeFormatValue.ActualValue.NumericID == 0)
                        {
                            details.BarcodeData[i].ScanGrade = BarcodeDetails.ConvertToGrade(scanGrade);
                        }
                        else
                        {
                            details.BarcodeData[i].ScanGrade = string.Format("{0:0.0}", scanGrade);
                        }
                    }
                    else
                    {
                        details.BarcodeData[i].Symbol = ViewModelBase._OmittedString;
                        details.BarcodeData[i].Data = ViewModelBase._OmittedString;
                        details.BarcodeData[i].Length = ViewModelBase._OmittedString;
                        details.BarcodeData[i].ScanGrade = ViewModelBase._OmittedString;
                    }

                    // Only non-null slots copy the array's Visible flag. Null slots are forced
                    // hidden in the else branch.
                    details.BarcodeData[i].Visible = bcrResultArrayValue.Visible;
                }
                else
                {
                    details.BarcodeData[i].Visible = false;
                }
            }
        }

		/// <summary>
		/// Builds the area row. The count drives the result text, two flags mark partial and
		/// clipped results, and AreaDetails carries range bounds, unit keys and the blob list.
		/// </summary>
		private void CreateArea(ToolResult tr, Tool t)
		{
			tr.Result = LanguageResource.Create(Languages.TextKey.Inspection_WaitingForTrg, "Waiting For Trigger...");
			((Integer32Value)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.Count")).PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "IsResultOmitted")
					{
						tr.Result = OmittedStringLang;
					}
					else if (e.PropertyName == "ActualValue")
					{
						// The count is read from the sender, not a captured variable, so the cast
						// must match the subscribed value's type.
						tr.Result = LanguageResource.CreateLiteral(((Integer32Value)s).ActualValue.ToString());
					}
				};

			((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.PartialResults")).PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
                    // Partial and clipped flags update only on ActualValue events.
                    tr.IsPartial = ((BooleanValue)s).ActualValue;
				}
			};

            ((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.AnnotationClipped")).PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
                    tr.IsClipped = ((BooleanValue)s).ActualValue;
				}
			};

			tr.AreaDetails = new AreaDetails();

            // Unit keys are read once now so labels show before any change. The handlers below
            // update them on UnitsTextKey events.
            tr.AreaDetails.GUI_UNIT_AREA = ((FloatRangeValue)t.GetDataValue("Sensor.Inspection.Tools.Area.Results.Area.Range")).UnitsTextKey;
            tr.AreaDetails.GUI_UNIT_LENGTH = ((AreaResultValue)t.GetDataValue("Sensor.Inspection.Tools.Area.Results.Area.Blobs")).UnitsTextKey;

			((FloatRangeValue)t.GetDataValue("Sensor.Inspection.Tools.Area.Results.Area.Range")).PropertyChanged += (s, e) =>
			 {
				 if (e.PropertyName == "IsResultOmitted")
				 {
				     tr.AreaDetails.AreaMin = tr.AreaDetails.AreaMax = ViewModelBase._OmittedString;
				 }
				 else if (e.PropertyName == "ActualValue")
				 {
					 // Bounds use the view model's Precision with no group separators, so a
					 // thousand prints as 1000.
					 tr.AreaDetails.AreaMin = (s as FloatRangeValue).ActualValue.Lower.ToStringForDisplay(Precision:Precision, GroupSep: GroupSeparator.None);
				     tr.AreaDetails.AreaMax = (s as FloatRangeValue).ActualValue.Upper.ToStringForDisplay(Precision:Precision, GroupSep: GroupSeparator.None);
				 }
                 else if (e.PropertyName == "UnitsTextKey")
                 {
                     tr.AreaDetails.GUI_UNIT_AREA = (s as FloatRangeValue).UnitsTextKey;
                 }
			 };

             //<remarks>
             //  tr.AreaDetails.AreaResults can live on outside of the life time of the tr.AreaDetails, so ReplaceList
             //  is used to update the result showing the area blobs in the grid.
             //</remarks>
         ((AreaResultValue)t.GetDataValue("Sensor.Inspection.Tools.Area.Results.Area.Blobs")).PropertyChanged += (s, e) =>
             {
                 if (e.PropertyName == "ActualValue")
                 {
                     // The third argument is true when the area details are collapsed.
                     ReplaceList(tr.AreaDetails.AreaResults, (s as AreaResultValue).ActualValue, !tr.AreaDetails.IsExpanded);
                 }
                 else if (e.PropertyName == "UnitsTextKey")
                 {
                     tr.AreaDetails.GUI_UNIT_LENGTH = (s as AreaResultValue).UnitsTextKey;
                 }
             };
		}

		/// <summary>
		/// Builds the blemish row. It has the same count, partial and clipped wiring as the area
		/// row, plus integer edge-length bounds and a list of edge lengths.
		/// </summary>
		private void CreateBlemish(ToolResult tr, Tool t)
		{
			tr.Result = LanguageResource.Create(Languages.TextKey.Inspection_WaitingForTrg, "Waiting For Trigger...");
			((Integer32Value)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.Count")).PropertyChanged += (s, e) =>
				{
				    if (e.PropertyName == "IsResultOmitted")
				    {
                        tr.Result = OmittedStringLang; 
				    }
				    else if (e.PropertyName == "ActualValue")
					{
						tr.Result = LanguageResource.CreateLiteral((s as Integer32Value).ActualValue.ToString());
					}
				};


            // No need to connect to "ToolStatus" as this will only evaluate after  "Sensor.OverallStatus.Valid"
            ((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.PartialResults")).PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
                    tr.IsPartial = ((BooleanValue)s).ActualValue;
				}
			};

			((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.AnnotationClipped")).PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					tr.IsClipped = ((BooleanValue)s).ActualValue;
				}
			};

			// BlemishDetails is given the view model's transformSettings.
			tr.BlemishDetails = new BlemishDetails(transformSettings);

			// Blemish detail changes reach the grid's selected-item handler, as barcode details
			// do.
			tr.BlemishDetails.PropertyChanged += ToolDataGridSelectedItemChangedEvent;

			((Integer32RangeValue)t.GetDataValue("Sensor.Inspection.Tools.Blemish.Results.EdgeLengthRange")).PropertyChanged += (s, e) =>
			{
				if(e.PropertyName == "IsResultOmitted")
				{
					// An omitted range blanks both bounds at once.
					tr.BlemishDetails.EdgeMin = tr.BlemishDetails.EdgeMax = ViewModelBase._OmittedString;
				}
				else if (e.PropertyName == "ActualValue")
				{
					// Integer bounds use plain ToString, with no Precision or separator options,
					// unlike the area bounds.
					tr.BlemishDetails.EdgeMin = (s as Integer32RangeValue).ActualValue.Lower.ToString();
					tr.BlemishDetails.EdgeMax = (s as Integer32RangeValue).ActualValue.Upper.ToString();
				}
			};

            //<remarks>
			//  tr.BlemishDetails.BlemishBlobs can live on outside of the life time of the tr.BlemishDetails, so ReplaceList
			//  is used to update the result showing the blemish blobs in the grid.
			//</remarks>
			((Integer32ListValue)t.GetDataValue("Sensor.Inspection.Tools.Blemish.Results.EdgeLengths")).PropertyChanged += (s, e) =>
			{
                if (e.PropertyName == "ActualValue")
                {
                    // The third argument is true when the blemish details are collapsed.
                    ReplaceList(tr.BlemishDetails.BlemishBlobs, (s as Integer32ListValue).ActualValue, !tr.BlemishDetails.IsExpanded);
                }
			};
		}

		/// <summary>
		/// Builds the match row: count, percentage range, translation flag, teach location,
		/// location offset, length units, the match list and, on sensors that support them,
		/// buffer-full flags.
		/// </summary>
		private void CreateMatch(ToolResult tr, Tool t)
		{
			tr.Result = LanguageResource.Create(Languages.TextKey.Inspection_WaitingForTrg, "Waiting For Trigger...");
			((Integer32Value)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.Count")).PropertyChanged += (s, e) =>
				{
				    if(e.PropertyName == "IsResultOmitted")
{
					    tr.Result = OmittedStringLang ;
                    }
				    else if (e.PropertyName == "ActualValue")
				    {
						tr.Result = LanguageResource.CreateLiteral((s as Integer32Value).ActualValue.ToString());
				    }
				};

			// MatchDetails shares the view model's transformSettings, which each incoming match
			// point also receives below.
			tr.MatchDetails = new MatchDetails(transformSettings);
			tr.MatchDetails.PropertyChanged += ToolDataGridSelectedItemChangedEvent;
			// Percentage bounds are seeded from the current range before subscribing, using plain
			// ToString.
			tr.MatchDetails.PercentageMin = (t.GetDataValue("Sensor.Inspection.Tools.Match.Results.MatchPercentageRange") as FloatRangeValue).ActualValue.Lower.ToString();
			tr.MatchDetails.PercentageMax = (t.GetDataValue("Sensor.Inspection.Tools.Match.Results.MatchPercentageRange") as FloatRangeValue).ActualValue.Upper.ToString();



			((FloatRangeValue)t.GetDataValue("Sensor.Inspection.Tools.Match.Results.MatchPercentageRange")).PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "IsResultOmitted")
				{
                    tr.MatchDetails.PercentageMin = tr.MatchDetails.PercentageMax = ViewModelBase._OmittedString;
				}
				else if (e.PropertyName == "ActualValue")
				{
                    tr.MatchDetails.PercentageMin = (s as FloatRangeValue).ActualValue.Lower.ToString();
                    tr.MatchDetails.PercentageMax = (s as FloatRangeValue).ActualValue.Upper.ToString();
                }
			};

			// Seeds the translation flag now and updates it on later ActualValue events.
			BooleanValue transrotenable = t.GetDataValue("Sensor.Inspection.Tools.Base.Inputs.EnableTranslation") as BooleanValue;
            tr.MatchDetails.IsTransrotEnabled = transrotenable.ActualValue;
			transrotenable.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "ActualValue")
				{
					tr.MatchDetails.IsTransrotEnabled = transrotenable.ActualValue;
				}
			};


			// The teach location starts as omitted text. It gets numbers only when the anchor
			// input is active. UseRWCValues picks the RWC_x/RWC_y pair over x/y, while the angle
			// always comes from theta.
			AnchorPointValue anchor = t.GetDataValue("Sensor.Inspection.Tools.Base.Inputs.ReferenceAnchor") as AnchorPointValue;
			tr.MatchDetails.TeachLocation = new MatchLocation() { X = ViewModelBase._OmittedString , Y = ViewModelBase._OmittedString , Angle = ViewModelBase._OmittedString };
			if (!anchor.IsInputInactive)
			{
			    if (anchor.UseRWCValues())
			    {
                    tr.MatchDetails.TeachLocation.X = anchor.ActualValue.RWC_x.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
			        tr.MatchDetails.TeachLocation.Y = anchor.ActualValue.RWC_y.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
			        tr.MatchDetails.TeachLocation.Angle = anchor.ActualValue.theta.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                }
			    else
			    {
			        tr.MatchDetails.TeachLocation.X = anchor.ActualValue.x.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
			        tr.MatchDetails.TeachLocation.Y = anchor.ActualValue.y.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
			        tr.MatchDetails.TeachLocation.Angle = anchor.ActualValue.theta.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
			    }
			}

			anchor.PropertyChanged += (s, e) =>
			{
				// Also reacting to IsInputInactive means switching the anchor off blanks all three
				// fields without waiting for a new value.
				if (e.PropertyName == "ActualValue" || e.PropertyName == "IsInputInactive")
				{
					if (anchor.IsInputInactive)
						tr.MatchDetails.TeachLocation.X = tr.MatchDetails.TeachLocation.Y = tr.MatchDetails.TeachLocation.Angle = ViewModelBase._OmittedString;
                    else if (anchor.UseRWCValues())
                    {
                        tr.MatchDetails.TeachLocation.X = anchor.ActualValue.RWC_x.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                        tr.MatchDetails.TeachLocation.Y = anchor.ActualValue.RWC_y.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                        tr.MatchDetails.TeachLocation.Angle = anchor.ActualValue.theta.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                    }
                    else
				    {
                        tr.MatchDetails.TeachLocation.X = anchor.ActualValue.x.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                        tr.MatchDetails.TeachLocation.Y = anchor.ActualValue.y.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                        tr.MatchDetails.TeachLocation.Angle = anchor.ActualValue.theta.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
				    }
					// Raised on the view model itself, because TeachLocation's fields are changed
					// in place rather than replaced.
					NotifyPropertyChanged("TeachLocation");
				}
				else if (e.PropertyName == "VectorAnnotations")
				{
					// Vector annotation changes on the anchor are forwarded as a view model
					// property change.
					NotifyPropertyChanged("VectorAnnotations");
				}
            };

			TransrotValue transrot = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.TransrotProduced") as TransrotValue;

			// Offsets stay as omitted text until the first transrot event. Unlike the teach
			// location, no current value is read here.
			tr.MatchDetails.LocationOffset = new MatchLocation() {X = ViewModelBase._OmittedString ,Y = ViewModelBase._OmittedString , Angle = ViewModelBase._OmittedString};

			transrot.PropertyChanged += (s, e) =>
			{
                if (e.PropertyName == "ActualValue")
                {
                    // dx, dy and dtheta use the same Precision and no-separator formatting as the
                    // teach location.
                    tr.MatchDetails.LocationOffset.X = transrot.ActualValue.dx.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                    tr.MatchDetails.LocationOffset.Y = transrot.ActualValue.dy.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                    tr.MatchDetails.LocationOffset.Angle = transrot.ActualValue.dtheta.ToStringForDisplay(GroupSep: GroupSeparator.None, Precision: Precision);
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    tr.MatchDetails.LocationOffset.X = tr.MatchDetails.LocationOffset.Y = tr.MatchDetails.LocationOffset.Angle = ViewModelBase._OmittedString;
                }
			};

            // Length units come from the X test-location bin statistics value and are updated on
            // its UnitsTextKey events.
            tr.MatchDetails.GUI_UNIT_LENGTH = ((FloatStatisticsValue)t.GetDataValue("Sensor.Inspection.Tools.Match.BinnedResult.TestLocationXBin")).UnitsTextKey;
            ((FloatStatisticsValue)t.GetDataValue("Sensor.Inspection.Tools.Match.BinnedResult.TestLocationXBin")).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "UnitsTextKey")
                {
                    tr.MatchDetails.GUI_UNIT_LENGTH = (s as FloatStatisticsValue).UnitsTextKey;
                }
            };

			((MatchPointListValue)t.GetDataValue("Sensor.Inspection.Tools.Match.Results.Matches")).PropertyChanged += (s, e) =>
			{
                // Before the list is replaced, each incoming match point is given the shared
                // transformSettings.
                if (e.PropertyName == "ActualValue")
                {
                    foreach (MatchPoint match in (s as MatchPointListValue).ActualValue)
                    {
                        match.transformSettings = transformSettings;
                    }

                    //<remarks>
                    //  tr.MatchDetails.PercentageMatches can live on outside of the life time of the tr.MatchDetails, so ReplaceList
                    //  is used to update the result showing the matches in the Match tool's result grid.
                    //</remarks>
                    ReplaceList(tr.MatchDetails.PercentageMatches, (s as MatchPointListValue).ActualValue, !tr.MatchDetails.IsExpanded);
                }
			};

            // Only some sensor models support the following "FeatureFlags".  The older sensors will not have these feature flags so don't connect to anything.
            if (_sensorContext.InspectionNotifier.FeatureFlags.SupportsMatchResultBufferFull)
            {
                ((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Match.Results.SearchBufferFull")).PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        // Search and teach buffer-full flags exist only on sensors whose feature
                        // flags report support, so these subscriptions are made only there.
                        tr.IsSearchBufferFull = ((BooleanValue)s).ActualValue;
                    }
                };

                ((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Match.Results.TeachBufferFull")).PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        tr.IsTeachBufferFull = ((BooleanValue)s).ActualValue;
                    }
                };
            }
		}
	}
}
