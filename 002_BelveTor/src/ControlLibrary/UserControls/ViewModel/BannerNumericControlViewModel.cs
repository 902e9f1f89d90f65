/*
 * Holds the state behind a numeric banner control: a value, its units, a slider-visibility flag,
 * and nested objects for the parameter limits and layout. Spin requests arrive through SpinCommand
 * and go to OnSpin, which moves ParameterValue by one only while the result stays inside
 * Parameter.AllowedRange. The nested Parameter and LayoutData instances are created once and never
 * replaced, so callers change their inner properties rather than the objects themselves.
 * DisplayUnitMode is a plain data item describing one unit display mode.
 */
using System;
using Microsoft.Windows.Controls;
using BelveTor.Common;
using BelveTor.Model.Common;
using BelveTor.ViewModel;

namespace BelveTor.ControlLibrary.UserControls.ViewModel
{
    public class BannerNumericControlViewModel : ViewModelBase
    {
        #region fields

        /// <summary>
        /// Created with the view model and exposed without a setter, so the same instance lasts for
        /// the view model's lifetime.
        /// </summary>
        private NumericParameter _parameter = new NumericParameter();
        private NumericLayoutData _layoutData = new NumericLayoutData();
        private object _units;
        /// <summary>
        /// Starts at 0, which equals the default lower limit, so a first decrease is refused until
        /// the range or the value changes.
        /// </summary>
        private int _parameterValue;
        /// <summary>
        /// Sliders start out visible.
        /// </summary>
        private bool _isSlidersVisible = true;

        #endregion

        #region public  properties

        public NumericParameter Parameter
        {
            get
            {
                return _parameter;
            }
        }

        public NumericLayoutData LayoutData
        {
            get
            {
                return _layoutData;
            }
        }

        public object Units
        {
            get
            {
                return _units;
            }
            set
            {
                Set(() => Units, ref _units, value);
            }
        }

        public int ParameterValue
        {
            get
            {
                return _parameterValue;
            }
            set
            {
                Set(() => ParameterValue, ref _parameterValue, value);
            }
        }

        public bool IsSlidersVisible
        {
            get
            {
                return _isSlidersVisible;
            }
            set
            {
                Set(() => IsSlidersVisible, ref _isSlidersVisible, value);
            }
        }

        

        #endregion

        #region contructors

        public BannerNumericControlViewModel()
        {
        }

        #endregion

        #region nested classes

        public class NumericParameter : ViewModelBase
        {
            #region fields

            /// <summary>
            /// Readonly, so the range object itself is fixed and its limits are adjusted through
            /// Upper and Lower.
            /// </summary>
            private readonly NumericRange _allowedRange = new NumericRange();
            private bool _isLocked;

            #endregion

            #region properties

            public bool IsLocked
            {
                get
                {
                    return _isLocked;
                }
                set
                {
                    Set(() => IsLocked, ref _isLocked, value);
                }
            }

            public NumericRange AllowedRange
            {
                get
                {
                    return _allowedRange;
                }
            }

            #endregion
        }

        public class NumericLayoutData : ViewModelBase
        {
            #region fields

            private object _layoutItem;

            #endregion

            #region properties

            public object LayoutItem
            {
                get
                {
                    return _layoutItem;
                }
                set
                {
                    Set(() => LayoutItem, ref _layoutItem, value);
                }
            }

            #endregion
        }

        public class NumericRange : ViewModelBase
        {
            #region fields

            /// <summary>
            /// The default range is 0 to Int32.MaxValue, and nothing here keeps Lower at or below
            /// Upper.
            /// </summary>
            private int _upper = Int32.MaxValue;
            private int _lower;

            #endregion

            #region public properties

            public int Upper
            {
                get
                {
                    return _upper;
                }
                set
                {
                    Set(() => Upper, ref _upper, value);
                }
            }

            public int Lower
            {
                get
                {
                    return _lower;
                }
                set
                {
                    Set(() => Lower, ref _lower, value);
                }
            }

            #endregion
        }

        #endregion

        #region Commands

        #region Spin

        /// <summary>
        /// Each read builds a new command around OnSpin, so reading the property twice gives two
        /// distinct instances.
        /// </summary>
        public DelegateCommand<SpinEventArgs> SpinCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(
                    param =>
                        OnSpin(param));
            }
        }

        /// <summary>
        /// Steps ParameterValue by one in the requested direction and leaves it unchanged when the
        /// step would leave the allowed range. For example, with value 5 and Upper 5, the check 6
        /// &lt;= 5 fails and nothing changes. Any other direction value matches no case and does
        /// nothing.
        /// </summary>
        private void OnSpin(SpinEventArgs e)
        {
            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    if (ParameterValue + 1 <= Parameter.AllowedRange.Upper)
                    {
                        // Assigning through the property routes the change through Set rather than
                        // writing the field directly.
                        ParameterValue++;
                    }
                    break;
                case SpinDirection.Decrease:
                    if (ParameterValue - 1 >= Parameter.AllowedRange.Lower)
                    {
                        ParameterValue--;
                    }
                    break;
            }
        }

        #endregion Spin

        #endregion
    }

    public class DisplayUnitMode
    {
        public string ModeName { get; set; }
        public string Description { get; set; }
        public string ImageUri { get; set; }
        public TransformModeType ModeType { get; set; }

        /// <summary>
        /// Returns ModeName, so converting the item to a string shows that name, or null if it was
        /// never set.
        /// </summary>
        public override string ToString()
        {
            return ModeName;
        }
    }
}
