/*
 * A view model for a math-test layout element. It reads a range value and a computed value from
 * named entries of the layout aggregate. It picks a child view model by the runtime type of the
 * range. It reads an IsTest flag from the layout item. It exposes these values for binding and
 * raises change notifications through the base class.
 */
using System.ComponentModel;
using BelveTor.ViewModel;
using BelveTor.Model.Layouts;
using System.Linq.Expressions;
using System;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class MathTestViewModel : LayoutDataViewModel
    {
        private readonly DataValue _range;
        private readonly ViewModelBase _rangeVM;
        private readonly DataValue _ComputedValue;

        private bool _isTest;
        public bool IsTest
        {
            get { return _isTest; }
            set
            {
                if (_isTest != value)
                {
                    _isTest = value;
                    NotifyPropertyChanged(() => IsTest);
                }
            }
        }

        private LayoutDataAggregateValue _aggregateValue;

        public MathTestViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            // Only the first aggregate value is used; its layout item supplies the IsTest flag.
            _aggregateValue = layoutDataAggregate.DataValues[0];
            // The cast requires the "Range" entry to be a LayoutData; any other type throws
            // InvalidCastException.
            _range = ((LayoutData)layoutDataAggregate["Range"]).DataValue;
            _ComputedValue = ((LayoutData)layoutDataAggregate["ComputedValue"]).DataValue;


            bool isTest;
            // bool.TryParse yields false for text that is missing or not "true"/"false", so IsTest
            // defaults to false.
            bool.TryParse(_aggregateValue.LayoutItem["IsTest"], out isTest);
            IsTest = isTest;

            // Integer and float ranges both get the same combined range view model with sliders
            // hidden. A boolean range gets a boolean view model. Any other range type leaves
            // RangeVM null.
            if (_range is Integer32RangeValue)
            {
                _rangeVM = new BannerCombinedRangeControlViewModel(toolVm, layoutDataAggregate)
                               {IsSlidersVisible = false};
            }
            else if (_range is FloatRangeValue)
            {
                _rangeVM = new BannerCombinedRangeControlViewModel(toolVm, layoutDataAggregate)
                {
                    IsSlidersVisible = false
                };
            }
            else if (_range is BooleanValue)
            {
                _rangeVM = new BooleanValueViewModel(layoutDataAggregate) { IsEnabledDisabled = false };
            }

            // The summary's enabled/disabled behaviour is turned off in the same way as a boolean
            // range.
            if (SummaryVm is BooleanValueViewModel)
                (SummaryVm as BooleanValueViewModel).IsEnabledDisabled = false;
        }

        private void typeVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays any property change from the sender as a change of IsChecked.
            NotifyPropertyChanged(()=> IsChecked);
        }


        public bool IsFloat
        {
            get
            {
                // Recomputed from the range type on each read.
                return _range is FloatRangeValue;
            }
        }

        public DataValue ComputedValue
        {
            get { return _ComputedValue; }
        }
        
        public ViewModelBase RangeVM {
            get
            {
                return _rangeVM;
            }
        }
    }
}
