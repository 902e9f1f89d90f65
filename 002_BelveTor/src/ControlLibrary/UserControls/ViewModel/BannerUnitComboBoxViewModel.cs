/*
 * Holds the choices and the current selection for a unit combo box: a list of DisplayUnitMode
 * items and the chosen one.
 */
using System.Collections.Generic;
using BelveTor.ViewModel;

namespace BelveTor.ControlLibrary.UserControls.ViewModel
{
    public class BannerUnitComboBoxViewModel : ViewModelBase
    {
        #region fields

        private List<DisplayUnitMode> _availableDisplayUnitMode;
        private DisplayUnitMode _displayUnitMode;

        #endregion

        #region properties

        /// <summary>
        /// Not tied to AvailableDisplayUnitModes, so any value is accepted, including one outside
        /// the list or null.
        /// </summary>
        public DisplayUnitMode SelectedMode
        {
            get
            {
                return _displayUnitMode;
            }
            set
            {
                Set(() => SelectedMode, ref _displayUnitMode, value);
            }
        }

        /// <summary>
        /// Replacing the list goes through Set, but adding or removing items in the existing list
        /// does not.
        /// </summary>
        public List<DisplayUnitMode> AvailableDisplayUnitModes
        {
            get
            {
                return _availableDisplayUnitMode;
            }
            set
            {
                Set(() => AvailableDisplayUnitModes, ref _availableDisplayUnitMode, value);
            }
        }

        #endregion

        #region constructors

        public BannerUnitComboBoxViewModel()
        {
        }

        #endregion
    }
}
