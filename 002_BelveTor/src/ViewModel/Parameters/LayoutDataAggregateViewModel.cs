/*
 * Maps a layout data aggregate to the view model that edits it. The choice is made by the
 * aggregate's ViewType string and, for unrecognised view types, by the tool's type. The class
 * holds only a static factory and logger, so it is used without an instance. The result can be
 * null, and callers must handle that.
 */
using System;
using BelveTor.UserControls.ViewModel;
using BelveTor.Model.Layouts;

namespace BelveTor.ViewModel.Parameters
{
  public class LayoutDataAggregateViewModel
  {

    public LayoutDataAggregateViewModel()
    { }

    #region Private Members

    /// <summary>
    /// Static logger for this class; it records only exceptions thrown while building the fallback
    /// view models.
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion Private Members

    #region Public Methods

    /// <summary>
    /// Each known ViewType string maps to one concrete view model built from the tool view model
    /// and the aggregate. Exceptions from these constructors are not caught and reach the caller.
    /// "?" yields a plain LayoutDataViewModel.
    /// </summary>
    public static LayoutDataViewModel GetViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
    {
      string a = layoutDataAggregate.ViewType;

      switch (a)
      {
				case "CombinedRange":
					return new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate);
        case "2DBarcodes":
          return new BannerDataMatrixControlViewModel(toolVM, layoutDataAggregate);
				case "QRCode":
					return new BannerQrCodeControlViewModel(toolVM, layoutDataAggregate);
				case "Linear":
          return new BannerLinearControlViewModel(toolVM, layoutDataAggregate);
        case "PostalBarcodes":
          return new BannerPostalBarcodesControlViewModel(toolVM, layoutDataAggregate);
        case "StringCompare":
          return new BannerStringControlViewModel(toolVM, layoutDataAggregate);
        case "Pattern":
          return new BannerPatternControlViewModel(toolVM, layoutDataAggregate);
        case "Trigger":
          return new BannerTriggerControlViewModel(toolVM, layoutDataAggregate);
				case "MathOperator":
					return new MathOperatorViewModel(toolVM, layoutDataAggregate);
				case "MathOperand":
					return new MathOperandViewModel(toolVM, layoutDataAggregate);
				case "MathOperandList":
					return new MathOperandListViewModel(toolVM, layoutDataAggregate);
				case "MathSummary":
					return new MathSummaryViewModel(toolVM, layoutDataAggregate);
				case "MathTest":
					return new MathTestViewModel(toolVM, layoutDataAggregate);
        // The slider is built from only the first data value, so an aggregate with no values
        // returns null instead of indexing past the end.
        case "BannerSlider":
          if (layoutDataAggregate.DataValues.Count == 0)
            return null;
          return new BannerSliderControlViewModel(toolVM, layoutDataAggregate.DataValues[0]);
        case "BannerBinnedSlider":
          return new BannerSliderWithBinsViewModel(toolVM, layoutDataAggregate, true);
        case "FilterType":
          return new BannerFilterTypeViewModel(toolVM, layoutDataAggregate);
        case "BannerCharacteristics":
          return new BannerCharacteristicsControlViewModel(toolVM, layoutDataAggregate);
				case "BannerEdgeThreshold":
					return new BannerEdgeThresholdControlViewModel(toolVM, layoutDataAggregate);
      	// BannerThreshold and BannerBeadThreshold both get the same threshold view model.
      	case "BannerThreshold":
					return new BannerThresholdControlViewModel(toolVM, layoutDataAggregate);
				case "BannerBeadThreshold":
          return new BannerThresholdControlViewModel(toolVM, layoutDataAggregate);
        case "BannerGraph":
          return new BannerGraphControlViewModel(toolVM, layoutDataAggregate);
        case "DebugCommands":
          return new BannerDebugControlViewModel(toolVM, layoutDataAggregate);
				case "AutoExposure":
					return new BannerAutoExposureControlViewModel(toolVM, layoutDataAggregate);
				case "AutoLearn":
					return new BannerAutoLearnControlViewModel(toolVM, layoutDataAggregate);
				case "MeasureOperand":
					return new BannerMeasureOperandControlViewModel(toolVM, layoutDataAggregate);
				case "MeasureOperand_2":
					return new BannerMeasureOperandControlViewModel_2(toolVM, layoutDataAggregate);
        case "BannerStrobe":
          return new BannerStrobeControlViewModel(toolVM, layoutDataAggregate);
				case "Focus":
          return new BannerFocusControlViewModel(toolVM, layoutDataAggregate);
				case "BannerReferenceAnchor":
					return new BannerReferenceAnchorViewModel(toolVM, layoutDataAggregate);
				case "LogicOperator":
          return new LogicOperatorViewModel(toolVM, layoutDataAggregate);
				case "LogicSummary":
					return new LogicSummaryViewModel(toolVM, layoutDataAggregate);
				case "LogicOperandList":
          return new LogicOperandListViewModel(toolVM, layoutDataAggregate);
				case "LogicOutputIO":
          return new LogicOutputIOViewModel(toolVM, layoutDataAggregate);
        case "CalibrationInfo":
          return new BannerInspectionCalibrationViewModel(toolVM, layoutDataAggregate);
        case "?":
          return new LayoutDataViewModel(toolVM, layoutDataAggregate);
        // For an unrecognised ViewType, the tool type decides. The checks run in sequence rather
        // than as else-if branches, and each match overwrites viewModel. A tool type that matches
        // none of them returns null.
        default:
          LayoutDataViewModel viewModel = null;
          try
          {
            if (toolVM.Tool.ToolTypeString == "Area" ||
						    toolVM.Tool.ToolTypeString == "Blemish" ||
						    toolVM.Tool.ToolTypeString == "Blob" ||
						    toolVM.Tool.ToolTypeString == "Bead" ||
						    toolVM.Tool.ToolTypeString == "AverageGray" ||
						    toolVM.Tool.ToolTypeString == "Math" ||
						    toolVM.Tool.ToolTypeString == "Edge" ||
						    toolVM.Tool.ToolTypeString == "Object" ||
						    toolVM.Tool.ToolTypeString == "LocateEx" ||
						    toolVM.Tool.ToolTypeString == "LineDetect" ||
						    toolVM.Tool.ToolTypeString == "CircleDetect")
            {
              // For example, a "Blob" tool with an unrecognised ViewType gets a combined range
              // view model.
              viewModel = new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate);
            }
            if (toolVM.Tool.ToolTypeString == "Match")
            {
              viewModel = new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate);
              // For "Match" tools, the layout item's text key decides: "LAYOUT_PATTERN" gives a
              // pattern view model, and anything else gives a combined range one, replacing the
              // one built just above.
              if (layoutDataAggregate.LayoutItem.TextKeyName == "LAYOUT_PATTERN")
              {
                viewModel = new BannerPatternControlViewModel(toolVM, layoutDataAggregate);
              }
              else
              {
                viewModel = new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate);
              }
            }
            if (toolVM.Tool.ToolTypeString == "Unspecified")
            {
              viewModel = new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate);
            }
          }
          catch (Exception ex)
          {
            // An exception while building the fallback is logged with the tool type and message
            // and not rethrown. The method then returns whatever viewModel held before the
            // failure, usually null.
            Log.ErrorFormat("An exception occurred in:{0}: {1}",toolVM.Tool.ToolTypeString, ex.Message);
          }
        return viewModel;
      }
    }
    #endregion Public Methods
  }
}
