/*
 * Builds the threshold section of a banner control from a layout data aggregate: enumeration
 * editors for threshold type and blob type, a reject-level slider, and range editors. The
 * constructor creates an adaptive range editor over the AdaptiveLimit and Statistics nodes. It
 * then creates either a fixed range editor, when the aggregate's TextID contains "BLOB", or a
 * fixed single slider, over the FixedRange and Statistics nodes. RangeViewModel and IsRange pick
 * the active editor from the summary value at construction and again each time its PendingValue
 * changes. UpdateExpanded recomputes the two expansion flags whenever the threshold or blob type
 * view models report a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using BelveTor.Converters;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using System.ComponentModel;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerThresholdControlViewModel : LayoutDataViewModel
    {
        private LayoutDataAggregate _layoutDataAggregate;

        private EnumerationValueViewModel _thresholdType;
        public EnumerationValueViewModel ThresholdType { get { return _thresholdType; } }
        public EnumerationValue Parameter { get { return (EnumerationValue)_thresholdType.Parameter; } }

        private EnumerationValueViewModel _blobType;
        public EnumerationValueViewModel BlobType { get { return _blobType; } }
        
        /// <summary>
        /// Holds whichever of the adaptive or fixed range editors is active, and it may still hold
        /// the last range editor after IsRange becomes false.
        /// </summary>
        private BannerCombinedRangeControlViewModel _rangeViewModel;
        private BannerCombinedRangeControlViewModel _adaptiveRangeVm;
        /// <summary>
        /// Exactly one of _fixedRangeVm and _fixedSingleVm is created, depending on the "BLOB" test
        /// in the constructor, and the other stays null.
        /// </summary>
        private BannerCombinedRangeControlViewModel _fixedRangeVm;
        private BannerSliderControlViewModel _fixedSingleVm;
        private BannerSliderControlViewModel _rejectSingleVm;

        /// <summary>
        /// The same list instance is passed to the adaptive editor's constructor and then changed
        /// before it is passed to the fixed editor's constructor.
        /// </summary>
        private List<string> _nodeList;
        private string _viewType;

        private bool _BlobTypeIsExpanded;
        public bool BlobTypeIsExpanded
        {
            get { return _BlobTypeIsExpanded; }
            private set
            {
                if (_BlobTypeIsExpanded != value)
                {
                    _BlobTypeIsExpanded = value;
                    NotifyPropertyChanged("BlobTypeIsExpanded");
                }
            }
        }

        public BannerSliderControlViewModel SingleViewModel { get { return _rejectSingleVm; } }

        private bool _SingleIsExpanded;
        public bool SingleIsExpanded
        {
            get { return _SingleIsExpanded; }
            private set
            {
                if (_SingleIsExpanded != value)
                {
                    _SingleIsExpanded = value;
                    NotifyPropertyChanged("SingleIsExpanded");
                }
            }
        }

        public BannerSliderControlViewModel FixedSingleViewModel { get { return _fixedSingleVm; } }
        public BannerCombinedRangeControlViewModel RangeViewModel
        {
            get { return _rangeViewModel; }
            set
            {
                if(_rangeViewModel != value)
                {
                    _rangeViewModel = value;
                    NotifyPropertyChanged("RangeViewModel");
                }
            }
        }

        /// <summary>
        /// The setter raises no notification, so each place that assigns it raises "IsRange"
        /// explicitly afterwards.
        /// </summary>
        public bool IsRange { get; private set; }

        public BannerThresholdControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
            _layoutDataAggregate = layoutDataAggregate;
            _viewType = layoutDataAggregate.ViewType;

            _thresholdType = new EnumerationValueViewModel(layoutDataAggregate["ThresholdType"]);
            _blobType = new EnumerationValueViewModel(layoutDataAggregate["BlobType"]);

            _rejectSingleVm = new BannerSliderControlViewModel(toolVM, layoutDataAggregate["RejectLevel"]);

            _nodeList = new List<string>();
            _nodeList.Add(layoutDataAggregate["AdaptiveLimit"].DataValue.TextID);
            _nodeList.Add(layoutDataAggregate["Statistics"].DataValue.TextID);
            _adaptiveRangeVm = new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate, _nodeList);
            // Enum.Parse with ignoreCase true maps the layout item's key name to a TextKey, and a
            // name with no matching member throws.
            _adaptiveRangeVm.LabelText = LanguageConverter.ConvertTextKey((TextKey)TextKey.Parse(typeof(TextKey), layoutDataAggregate["AdaptiveLimit"].LayoutItem.TextKeyName,true));
            
            // Swaps AdaptiveLimit for FixedRange at the front, so the list becomes FixedRange
            // followed by Statistics.
            _nodeList.RemoveAt(0);
            _nodeList.Insert(0, layoutDataAggregate["FixedRange"].DataValue.TextID);

            // Case-insensitive substring test, so a TextID such as "blobCheck" also takes the
            // range branch.
            if (_layoutDataAggregate.DataValue.TextID.ToUpperInvariant().Contains("BLOB"))
            {
                _fixedRangeVm = new BannerCombinedRangeControlViewModel(toolVM, layoutDataAggregate, _nodeList);
                _fixedRangeVm.LabelText = LanguageConverter.ConvertTextKey((TextKey)TextKey.Parse(typeof(TextKey), layoutDataAggregate["FixedRange"].LayoutItem.TextKeyName, true));
            }
            else
            {
                _fixedSingleVm = new BannerSliderControlViewModel(toolVM, layoutDataAggregate, _nodeList);
                _fixedSingleVm.LabelText = LanguageConverter.GetTextKey(layoutDataAggregate["FixedRange"].LayoutItem.TextKeyName);
            }

            // At construction the committed ActualValue decides the mode, while the handler below
            // reacts to the uncommitted PendingValue.
            if (((EnumerationValue)_layoutDataAggregate.SummaryValue).ActualValue.TextID.ToUpperInvariant().Contains("ADAPTIVE"))
            {
                RangeViewModel = _adaptiveRangeVm;
                RangeViewModel.ShowStatistics = true;

                IsRange = true;
            }
            else if (_fixedSingleVm == null)
            {
                RangeViewModel = _fixedRangeVm;
                RangeViewModel.ShowStatistics = true;

                IsRange = true;
            }
            else
            {
                // At construction RangeViewModel stays null in this case.
                IsRange = false;
            }
            NotifyPropertyChanged("IsRange");

            // Mirrors the constructor's selection, but it switches as soon as the user picks a new
            // value rather than when the value is committed.
            _layoutDataAggregate.SummaryValue.PropertyChanged += (s, e) =>
                {
                    if (s is EnumerationValue && e.PropertyName == "PendingValue")
                    {
                        if (((EnumerationValue)s).PendingValue.TextID.ToUpperInvariant().Contains("ADAPTIVE"))
                        {
                            RangeViewModel = _adaptiveRangeVm;
                            IsRange = true;
                            RangeViewModel.ShowStatistics = true;
                        }
                        else if (_fixedSingleVm == null)
                        {
                            RangeViewModel = _fixedRangeVm;
                            IsRange = true;
                            RangeViewModel.ShowStatistics = true;

                        }
                        else
                        {
                            // Only IsRange changes here, and RangeViewModel keeps the previously
                            // active range editor.
                            IsRange = false;
                        }
                        NotifyPropertyChanged("IsRange");
                    }
                };

            // Called once with null arguments to set both flags before the change handlers are
            // attached.
            UpdateExpanded(this, null);
            // Runs on any property change of these view models, whatever the property name.
            ThresholdType.PropertyChanged += new PropertyChangedEventHandler(UpdateExpanded);
            BlobType.PropertyChanged += new PropertyChangedEventHandler(UpdateExpanded);
        }

        private void UpdateExpanded(object sender, PropertyChangedEventArgs e)
        {
            // Unlike the constructor's tests, these comparisons are case-sensitive: the threshold
            // TextID must equal "Adaptive" exactly, and the view type must contain "Bead".
            BlobTypeIsExpanded = ThresholdType.ParameterValue.TextID.Equals("Adaptive") ||
                                 (_viewType.Contains("Bead"));

            // For example, an Adaptive threshold with blob type "Dark" expands the blob section
            // but not the single slider, and a "Bright" blob type expands both.
            SingleIsExpanded = (ThresholdType.ParameterValue.TextID.Equals("Adaptive") ||
                                (_viewType.Contains("Bead"))) &&
                                BlobType.ParameterValue.TextID.Equals("Bright");
        }
    }
}
