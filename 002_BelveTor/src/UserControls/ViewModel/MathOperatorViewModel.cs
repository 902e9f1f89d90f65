/*
 * Exposes a math operator choice for a layout item. The constructor wraps the aggregate's "Type",
 * "Single", "Dual" and "Array" entries in one wrapper and weakly subscribes to its property
 * changes. SelectedValue reads and writes go straight through to the wrapper. A change of the
 * wrapper's possible values drops the cached grouped list.
 */
using System;
using System.Linq;
using System.Windows.Data;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class MathOperatorViewModel : LayoutDataViewModel, ILanguageResource
    {
        private readonly MathOperatorWrapper _OperatorWrapper;
        private ListCollectionView _PossibleValuesList;

        public MathOperatorViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            // Each indexed entry is cast to LayoutData, so a missing key or a value of another
            // type fails here, before the wrapper is built.
            var type = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Type"]);
            var single = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Single"]);
            var dual = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Dual"]);
            var array = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["Array"]);
            _OperatorWrapper = new MathOperatorWrapper(type, single, dual, array);
            
            // The weak subscription keeps the wrapper's event from holding this view model alive;
            // the handler runs on the target passed as t.
            _OperatorWrapper.PropertyChangedWeakSubscribe(this, (t, s, e) => t.ChildVM_PropertyChanged(s, e));
        }

        private void ChildVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedValue":
                    NotifyPropertyChanged(() => SelectedValue);
                    break;
                case "PossibleValues":
                    // The cache is cleared before notifying, so bindings that re-read
                    // PossibleValuesList get a view rebuilt from the new options.
                    _PossibleValuesList = null;
                    NotifyPropertyChanged(() => PossibleValuesList);
                    break;
            }
        }

        public DataValue Parameter
        {
            // The parameter comes from the "Type" entry only.
            get { return _OperatorWrapper.TypeVm.Parameter; }
        }

        public CategoryEnumerationEntry SelectedValue
        {
            get { return _OperatorWrapper.SelectedValue; }
            set { _OperatorWrapper.SelectedValue = value; }
        }

        public ListCollectionView PossibleValuesList
        {
            get
            {
                if (_PossibleValuesList == null)
                {
                    // The view is built from a copy of the options taken at read, and is reused
                    // until the options change.
                    _PossibleValuesList = new ListCollectionView(_OperatorWrapper.PossibleValues.ToArray());
                    // Entries are grouped by their Category property.
                    _PossibleValuesList.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
                }
                return _PossibleValuesList;
            }
        }

        public string TextKeyName { get { return LayoutData.LayoutItem.TextKeyName; } }
        public string TextFallbackValue { get { return LayoutData.LayoutItem.TextFallbackValue; } }
    }
}
