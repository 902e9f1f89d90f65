/*
 * Pairs a fixed value of any type with a selection flag, so that a toggle button can show one
 * option and whether it is chosen.
 */
using BelveTor.ViewModel;
using BelveTor.Model.Common;

namespace BelveTor.InspectionLog.ViewModel
{
    public class ToggleButtonVM<T>: ViewModelBase
    {
        private readonly T _value;
        private bool _isSelected = false;

        /// <summary>
        /// The initial selection is applied through the IsSelected setter.
        /// </summary>
        public ToggleButtonVM(T value, bool isSelected)
        {
            _value = value;
            IsSelected = isSelected;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.Set(() => IsSelected, ref _isSelected, value); }
        }

        public T Value
        {
            get { return _value; }
        }
    }
}
