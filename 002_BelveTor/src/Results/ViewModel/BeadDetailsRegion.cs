/*
 * Display state for one kind of bead region: the count and lengths as text, an expanded flag, and
 * the list of individual lengths.
 */
using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One kind of bead region (good, narrow or wide): how many, their total and longest length.
    /// </summary>
    public class BeadDetailsRegion : ViewModelBase
    {
        /// <summary>
        /// Count is text rather than a number, so it arrives already formatted.
        /// </summary>
        private string _Count;
        public string Count
        {
            get { return _Count; }
            set { Set(() => Count, ref _Count, value); }
        }

        private string _TotalLength;
        public string TotalLength
        {
            get { return _TotalLength; }
            set { Set(() => TotalLength, ref _TotalLength, value); }
        }

        private string _LongestLength;
        public string LongestLength
        {
            get { return _LongestLength; }
            set { Set(() => LongestLength, ref _LongestLength, value); }
        }

        /// <summary>
        /// Each region has its own IsExpanded, so good, narrow and wide can be opened
        /// independently.
        /// </summary>
        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(() => IsExpanded, ref _IsExpanded, value); }
        }
    
        /// <summary>
        /// Readonly and created once, so views bound to Lengths keep the same collection. Change it
        /// in place.
        /// </summary>
        private readonly ObservableCollection<BeadLength> _Lengths = new ObservableCollection<BeadLength>();
        public ObservableCollection<BeadLength> Lengths
        {
            get { return _Lengths; }
        }
    }
}
