/*
 * Display state for the area tool's results: the range strings, the unit text keys, an expanded
 * flag and the rows of per-blob results.
 */
using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The area tool's results: the area range found and the units they are given in.
    /// </summary>
    public class AreaDetails : ToolDetails
    {
        private string _AreaMin;
        public string AreaMin
        {
            get { return _AreaMin; }
            // The lambda form takes the property's name from the expression, so a rename cannot
            // leave the change notice naming the old property.
            set { Set(() => AreaMin, ref _AreaMin, value); }
        }

        private string _AreaMax;
        public string AreaMax
        {
            get { return _AreaMax; }
            set { Set(() => AreaMax, ref _AreaMax, value); }
        }

        /// <summary>
        /// Units are held as TextKey values rather than ready text.
        /// </summary>
        private TextKey _GUI_UNIT_AREA;
        public TextKey GUI_UNIT_AREA
        {
            get { return _GUI_UNIT_AREA; }
            set { Set(() => GUI_UNIT_AREA, ref _GUI_UNIT_AREA, value); }
        }

        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(() => IsExpanded, ref _IsExpanded, value); }
        }
    
        /// <summary>
        /// The collection is created once and never replaced, so bindings to AreaResults stay
        /// attached. Rows are added and removed in place.
        /// </summary>
        private readonly ObservableCollection<AreaBlob> _AreaResults = new ObservableCollection<AreaBlob>();
        public ObservableCollection<AreaBlob> AreaResults
        {
            get { return _AreaResults; }
        }
    }
}
