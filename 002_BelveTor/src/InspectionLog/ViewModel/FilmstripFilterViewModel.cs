/*
 * Builds and rebuilds a predicate for filtering filmstrip items by pass/fail result, remote teach
 * and inspection number. The constructor takes the distinct inspection numbers of the full
 * collection, in ascending order, and keeps them in step as items are added or removed. It wraps
 * each number in a toggle button, and a filtered copy of those buttons holds only the selected
 * ones. A change to that selected subset, or to any of the three Show flags, calls FilterCreate,
 * which stores a new FilterMethod and raises FilterChanged.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.ViewModel;
using System.Collections.Generic;


namespace BelveTor.InspectionLog.ViewModel
{
    public class FilmstripFilterViewModel : ViewModelBase
    {
        private readonly IEventAggregator _aggregator;
        private readonly IBulkObservableCollection<ushort> _inspectionNumbers;
        private readonly IBulkObservableCollection<ToggleButtonVM<ushort>> _inspectionNumberButtons;
        private readonly IBulkObservableCollection<ToggleButtonVM<ushort>> _inspectionNumberButtonsSelected;
        private IBulkObservableCollection<FilmstripItemViewModel> _fullCollection;

        public FilmstripFilterViewModel(
            IEventAggregator aggregator, 
            FilmstripViewModel filmstrip, 
            IBulkObservableCollection<FilmstripItemViewModel> fullCollection)
        {
            _aggregator = aggregator;
            Filmstrip = filmstrip;
            _fullCollection = fullCollection;

            // Seeds the distinct, ascending number list from the items already present; later
            // changes arrive through the handler below.
            _inspectionNumbers = new BulkObservableCollection<ushort>(_fullCollection.Select(vm => vm.InspectionNumber).Distinct().OrderBy(n => n));

            // Filtering is disabled whenever the collection becomes empty.
            _fullCollection.CollectionChangedBulk += (s, e) =>
            {
                // Toggle the Enable Filtering
                EnableFiltering = _fullCollection.Count > 0;

                // Added Items
                if (e.NewItems != null)
                {
                    foreach (var vm in e.NewItems.OfType<FilmstripItemViewModel>())
                    {
                        ushort inspectionNumber = vm.InspectionNumber;

                        // Only insert if we don't already have the inspection number
                        if (!_inspectionNumbers.Contains(inspectionNumber))
                        {
                            // Insert inspection numbers in order.
                            var index = _inspectionNumbers.Where(n => n < inspectionNumber).Count();
                            _inspectionNumbers.Insert(index, inspectionNumber);
                        }
                    }
                }

                // Removed Items
                if (e.OldItems != null)
                {
                    // Find the unique numbers that are still in the collection
                    var remaining = _fullCollection.Select(vm => vm.InspectionNumber).Distinct().ToArray();

                    // Find the numbers that no longer exist, and remove them
                    foreach (var toBeRemoved in _inspectionNumbers.Where(n => !remaining.Contains(n)).ToArray())
                    {
                        _inspectionNumbers.Remove(toBeRemoved);
                    }
                }
            };

            // Each inspection number gets a toggle button that starts unselected.
            _inspectionNumberButtons = _inspectionNumbers.CreateTransform(us => new ToggleButtonVM<ushort>(us, false));

            _inspectionNumberButtonsSelected = _inspectionNumberButtons.CreateFilteredCopyOnPropertyChanged(button => button.IsSelected);

            // Selecting or deselecting a number button changes this subset, which rebuilds the
            // filter.
            _inspectionNumberButtonsSelected.CollectionChangedBulk += (s, e) =>
                {
                    FilterMethod = FilterCreate();
                };
        }

        public FilmstripViewModel Filmstrip { get; private set; }

        public IBulkObservableCollection<FilmstripItemViewModel> FullCollection
        {
            get
            {
                return _fullCollection;
            }
            set
            {
                Set(() => FullCollection, ref _fullCollection, value);
            }
        }

        public IBulkObservableCollection<ToggleButtonVM<ushort>> InspectionNumberButtons
        {
            get
            {
                return _inspectionNumberButtons.CreateReadOnly();
            }
        }

        private bool _showPass;
        public bool ShowPass
        {
            get { return _showPass; }
            set
            {
                // The filter is rebuilt only when Set reports that the value changed.
                if (Set(() => ShowPass, ref _showPass, value))
                {
                    FilterMethod = FilterCreate();
                }
            }
        }

        private bool _showFail;
        public bool ShowFail
        {
            get { return _showFail; }
            set
            {
                if (Set(() => ShowFail, ref _showFail, value))
                {
                    FilterMethod = FilterCreate();
                }
            }
        }

        private bool _showRemoteTeach;
        public bool ShowRemoteTeach
        {
            get { return _showRemoteTeach; }
            set
            {
                if (Set(() => ShowRemoteTeach, ref _showRemoteTeach, value))
                {
                    FilterMethod = FilterCreate();
                }
            }
        }

        public DelegateCommand ClearFiltersCommand
        {
            get
            {
                // A new command is created on every get; it clears the three flags and deselects
                // every number button, and each of these changes rebuilds the filter.
                return new DelegateCommand(o =>
                {
                    ShowFail = false;
                    ShowPass = false;
                    ShowRemoteTeach = false;

                    foreach (ToggleButtonVM<ushort> b in InspectionNumberButtons)
                    {
                        b.IsSelected = false;
                    }
                });
            }
        }

        private Predicate<FilmstripItemViewModel> _filterMethod;
        public Predicate<FilmstripItemViewModel> FilterMethod
        {
            get { return _filterMethod; }
            private set
            {
                // Listeners get FilterChanged only when Set reports a new predicate.
                if (Set(() => FilterMethod, ref _filterMethod, value))
                {
                    var handler = FilterChanged;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> FilterChanged;

        private bool _enableFiltering;
        public bool EnableFiltering
        {
            get { return _enableFiltering; }
            set
            {
                if (_enableFiltering == value) return;
                _enableFiltering = value;
                NotifyPropertyChanged(() => EnableFiltering);
            }
        }

        /// <summary>
        /// Starts from an always-true expression and ANDs on one condition per active restriction,
        /// so with nothing set every item passes.
        /// </summary>
        private Predicate<FilmstripItemViewModel> FilterCreate()
        {
            Expression<Func<FilmstripItemViewModel, bool>> expr = PredicateBuilder.True<FilmstripItemViewModel>();

            // Filter by pass fail
            if (ShowPass || ShowFail)
            {
                if (!ShowPass)
                    expr = expr.And(insp => insp.IsPass == false);

                if (!ShowFail)
                    expr = expr.And(insp => insp.IsPass == true);
            }

            // Filter by remote teach
            if (ShowRemoteTeach)
            {
                expr = expr.And(insp => insp.IsTeach == true);
            }

            // When no number button is selected, all numbers pass. Otherwise each unselected
            // number is excluded: with numbers 1, 2 and 3 and only 2 selected, the conditions
            // exclude 1 and 3.
            if (InspectionNumberButtons.Any(b => b.IsSelected))
            {
                foreach (var button in InspectionNumberButtons.Where(button => !button.IsSelected))
                {
                    // Copying Value into a local fixes this button's number into its condition as
                    // it is built.
                    ushort inspectionNumber = button.Value;
                    expr = expr.And(insp => insp.InspectionNumber != inspectionNumber);
                }
            }

            var predicate = expr.Compile();
            // Wraps the compiled Func in a lambda because Predicate is a different delegate type.
            return o => predicate(o);
        }
    }
}
