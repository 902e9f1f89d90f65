using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// The math tool's operator as one choice. The Type list says how many operands the operator
    /// takes ("Single", "Dual" or "Array"), and each of those has its own list of operations. The
    /// wrapper offers the operations of all three, each under its type, and choosing one sets
    /// both the operation and the type.
    /// </summary>
    public class MathOperatorWrapper : INotifyPropertyChanged
    {
        private readonly EnumerationValueViewModel _TypeVm;
        private readonly Dictionary<string, EnumerationValueViewModel> _OperationVms;
        private CategoryEnumerationEntry[] _PossibleValues;

        public event PropertyChangedEventHandler PropertyChanged;

        public MathOperatorWrapper(EnumerationValueViewModel typeVm, EnumerationValueViewModel singleVm, EnumerationValueViewModel dualVm, EnumerationValueViewModel arrayVm)
        {
            _TypeVm = typeVm;
            // Keyed by the TextID of the type entry, compared case-insensitively.
            _OperationVms = new Dictionary<string, EnumerationValueViewModel>(StringComparer.OrdinalIgnoreCase)
            {
                { "Single", singleVm },
                { "Dual", dualVm },
                { "Array", arrayVm },
            };

            foreach (var vm in _OperationVms.Values.Concat(new[] { typeVm }))
            {
                vm.PropertyChanged += Vm_PropertyChanged;
                vm.PossibleValues.CollectionChanged += PossibleValues_CollectionChanged;
            }
        }

        public EnumerationValueViewModel TypeVm { get { return _TypeVm; } }

        /// <summary>
        /// Every operation of every type, in the order of the types and then of the operations.
        /// A type with no list of its own offers nothing. Built on first read and again after a
        /// list changes.
        /// </summary>
        public IEnumerable<CategoryEnumerationEntry> PossibleValues
        {
            get
            {
                if (_PossibleValues == null)
                {
                    _PossibleValues = (from type in _TypeVm.PossibleValues
                                       let operations = OperationVm(type)
                                       where operations != null
                                       from operation in operations.PossibleValues
                                       select new CategoryEnumerationEntry(type, operation)).ToArray();
                }
                return _PossibleValues;
            }
        }

        /// <summary>
        /// The operation chosen in the list of the chosen type; null when either is not among the
        /// choices. Setting it sets the operation first, then the type.
        /// </summary>
        public CategoryEnumerationEntry SelectedValue
        {
            get
            {
                var type = _TypeVm.ParameterValue;
                var operations = OperationVm(type);
                if (operations == null || operations.ParameterValue == null)
                    return null;

                // Matched by the dictionary entries, which stay the same when a list is rebuilt.
                return PossibleValues.FirstOrDefault(v => v.Category.Entry == type.Entry && v.Entry.Entry == operations.ParameterValue.Entry);
            }
            set
            {
                if (value == null)
                    return;

                OperationVm(value.Category).ParameterValue = value.Entry;
                _TypeVm.ParameterValue = value.Category;
            }
        }

        private EnumerationValueViewModel OperationVm(ComboBoxEnumItem type)
        {
            EnumerationValueViewModel vm;
            if (type == null || !_OperationVms.TryGetValue(type.TextID, out vm))
                return null;
            return vm;
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
                NotifyPropertyChanged("SelectedValue");
        }

        private void PossibleValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _PossibleValues = null;
            NotifyPropertyChanged("PossibleValues");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
