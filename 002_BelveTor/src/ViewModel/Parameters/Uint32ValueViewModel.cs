/*
 * Binds an unsigned 32-bit parameter to the view, with spin stepping, a min and max taken from the
 * model limits, and an optional hold on server pushes. A write reaches PendingValue only when it
 * is within the limits. The push follows at once or, while HoldChanges is on, waits until the hold
 * is released. Any model change re-raises the value and both limits, and Summary joins the pending
 * value with the localized units.
 */
using System.ComponentModel;

using Microsoft.Windows.Controls;

using BelveTor.Common.WeakEvents;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel.Parameters
{
    public class Uint32ValueViewModel : ToolParameterViewModel
    {
        #region Fields

        private readonly Uint32Value _uint32Value;
        bool _HoldChangesPending = false;
        bool _HoldChanges = false;

        #endregion

        #region Commands
        /// <summary>
        /// A new command is built on each get, and it forwards spin events to OnSpin.
        /// </summary>
        public DelegateCommand<SpinEventArgs> SpinCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(param =>
                {
                    OnSpin(param);
                });
            }
        }
        #endregion

        #region Constructors
        public Uint32ValueViewModel(DataValue parameter)
            : base(parameter)
        {
            _uint32Value = parameter as Uint32Value;
            if (_uint32Value == null)
            {
                throw new System.InvalidOperationException("Uint32ValueViewModel expected IntegerValue in contructor");
            }
            Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
        }

        public Uint32ValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Limits can change along with the model, so min and max are raised on every change,
            // not just the value.
            NotifyPropertyChanged(()=>ParameterValue);
            NotifyPropertyChanged(()=>MinValue);
            NotifyPropertyChanged(()=>MaxValue);
        }

        #endregion

        #region Auto Properties

        public uint MinValue
        {
            get { return _uint32Value.Limits.MinValue; }
        }

        public uint MaxValue
        {
            get { return _uint32Value.Limits.MaxValue; }
        }

        /// <summary>
        /// Starts as true and only feeds the view; nothing here reads it when handling values.
        /// </summary>
        private bool _isSlidersVisible = true;

        public bool IsSlidersVisible
        {
            get { return _isSlidersVisible; }
            set
            {
                Set(() => IsSlidersVisible, ref _isSlidersVisible, value);
            }
        }

        public uint ParameterValue
        {
            get { return _uint32Value.PendingValue; }
            set
            {
                if(Parameter.IsLocked) return;
                if (value == ParameterValue) return;
                
                // A value outside the limits leaves PendingValue as it was, while the hold check
                // and the push below still run.
                if (_uint32Value.WithinLimits(value)) _uint32Value.PendingValue = value;

                if (HoldChanges)
                {
                    // The held edit is recorded by a flag only. The value pushed later is whatever
                    // PendingValue holds at release time.
                    _HoldChangesPending = true;
                    return;
                }
                PushValueToServer("ParameterValue");
            }
        }

        #endregion

        #region Summary / Unit

        public override string Summary
        {
            // Formatted as value, space, units: for example, a pending 25 with units text U gives
            // "25 U".
            get { return string.Format("{0} {1}", _uint32Value.PendingValue, Units); }
        }

        public override string Units
        {
            get { return LanguageConverter.ConvertTextKey(_uint32Value.UnitsTextKey); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each step is checked against the limits first. Unsigned math wraps, so stepping down
        /// from 0 is skipped before the limits check.
        /// </summary>
        private void OnSpin(SpinEventArgs e)
        {
            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    // The ++ and -- below go through the ParameterValue setter, so locking, limits
                    // and holding apply to spins just as they do to typed values.
                    if (_uint32Value.WithinLimits(ParameterValue + 1))
                        ParameterValue++;
                    break;

                case SpinDirection.Decrease:
                    if (ParameterValue > 0 && _uint32Value.WithinLimits(ParameterValue - 1))
                        ParameterValue--;
                    break;
            }
        }

        #endregion

        #region HoldChanges

        public bool HoldChanges
        {
            get
            {
                return _HoldChanges;
            }
            set
            {
                if (Set(() => HoldChanges, ref _HoldChanges, value))
                {
                    // Only the change from held to not held, with an edit pending, triggers a
                    // push. Several held edits therefore lead to one push of the latest value.
                    if (_HoldChangesPending && !value)
                    {
                        PushValueToServer("ParameterValue");
                        _HoldChangesPending = false;
                    }
                }
            }
        }

        #endregion
    }
}
