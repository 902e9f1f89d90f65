/*
 * Display state for the average gray tool's results, adding the standard deviation text to the
 * base details.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The average gray tool's results.
    /// </summary>
    public class AverageGrayDetails : ToolDetails
    {
        /// <summary>
        /// Held as text that has already been formatted.
        /// </summary>
        private string _StandardDeviation;
        public string StandardDeviation
        {
            get { return _StandardDeviation; }
            set { Set(() => StandardDeviation, ref _StandardDeviation, value); }
        }
    }
}
