/*
 * Holds the object tool's results, built on PolarityDetails' shared counts, flags and expander
 * states. It adds text keys for the count and width labels, the chosen width's index and three
 * ObjectResult lists for all, bright and dark objects. The constructor stores the calibration
 * settings in the inherited field, and the lists are created once so only their rows change.
 */
using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The object tool's results: bright and dark object counts and the width picked.
    /// </summary>
    public class ObjectDetails : PolarityDetails
    {
        /// <summary>
        /// The details of the given (object) tool's results, shown in the given calibration.
        /// </summary>
        public ObjectDetails(Tool tool, TransformSettings settings)
        {
            transformSettings = settings;
        }

        /// <summary>
        /// Label keys for the count and width sections, set from outside.
        /// </summary>
        private TextKey _CountTextKey;
        public TextKey CountTextKey
        {
            get { return _CountTextKey; }
            set { Set(() => CountTextKey, ref _CountTextKey, value); }
        }

        private TextKey _WidthTextKey;
        public TextKey WidthTextKey
        {
            get { return _WidthTextKey; }
            set { Set(() => WidthTextKey, ref _WidthTextKey, value); }
        }

        /// <summary>
        /// -1 means no width row is chosen; no previous index is kept.
        /// </summary>
        private int _SelectedObjectWidth = -1;
        public int SelectedObjectWidth
        {
            get { return _SelectedObjectWidth; }
            set { Set(() => SelectedObjectWidth, ref _SelectedObjectWidth, value); }
        }
    
        /// <summary>
        /// Readonly, like the bright and dark lists below, so bindings always point to the same
        /// three collections.
        /// </summary>
        private readonly ObservableCollection<ObjectResult> _TotalWidths = new ObservableCollection<ObjectResult>();
        public ObservableCollection<ObjectResult> TotalWidths
        {
            get { return _TotalWidths; }
        }

        private readonly ObservableCollection<ObjectResult> _BrightWidths = new ObservableCollection<ObjectResult>();
        public ObservableCollection<ObjectResult> BrightWidths
        {
            get { return _BrightWidths; }
        }

        private readonly ObservableCollection<ObjectResult> _DarkWidths = new ObservableCollection<ObjectResult>();
        public ObservableCollection<ObjectResult> DarkWidths
        {
            get { return _DarkWidths; }
        }
    }
}
