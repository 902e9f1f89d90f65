/*
 * Builds the view models for one page of a tool's layout and tracks whether any of them shows a
 * failed test. The constructor filters the page's layout items by the sensor's feature flags and
 * the tool type. It turns each remaining item into layout data and then a view model, and drops
 * items for which the factory returns null. It subscribes to each child and to the items inside
 * group children, so an "IsTestFailed" change recomputes TestFailed. Disposing the page disposes
 * every child and removes the child subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Common;
using BelveTor.Model;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel
{
    public class ToolPageViewModel : ViewModelBase, IEnumerable<LayoutDataViewModel>
    {
        private readonly Tool _Tool;
        private readonly ToolViewModel _ToolVm;

        private readonly LayoutPage _LayoutPage;
        private readonly List<LayoutDataViewModel> _Children;

        private bool _testFailed;

        public ToolPageViewModel(Tool tool, ToolViewModel toolVm, LayoutPage layoutPage)
        {
            _Tool = tool;
            _ToolVm = toolVm;
            _LayoutPage = layoutPage;

            var featureFlags = _ToolVm.SensorContext.InspectionNotifier.FeatureFlags;

            _Children = layoutPage.SubItems
                .Where(
                    it =>
                    {
                        // The pass/fail contribution input is shown only when the sensor supports
                        // it per tool.
                        if (it.AccessID == "Sensor.Inspection.Tools.Base.Inputs.ContributeToInspectionPassFail" && !featureFlags.SupportsIndividualToolContributeToInspectionPassFail)
                            return false;

                        // Exactly one of the two measure-operand views survives:
                        // "MeasureOperand_2" when SupportsMeasureTool_2 is set, "MeasureOperand"
                        // otherwise.
                        if (it.ViewType == "MeasureOperand" && !featureFlags.SupportsMeasureTool_2)
                            return false;
                        if (it.ViewType == "MeasureOperand_2" && featureFlags.SupportsMeasureTool_2)
                            return false;

                        // Match and Barcode tools never get the 2D search ROI item.
                        if (it.AccessID == "Sensor.Inspection.Tools.Base.Inputs.SearchROI.ROI2D" && tool.ToolTypeString == "Match")
                            return false;
                        if (it.AccessID == "Sensor.Inspection.Tools.Base.Inputs.SearchROI.ROI2D" && tool.ToolTypeString == "Barcode")
                            return false;

                        return true;
                    })
                .Select(li => LayoutData.Create(li, tool.GetDataValue, featureFlags))
                .Select(dvi => DataValueFactory.CreateLayoutDataViewModel(toolVm, dvi))
                .Where(vm => vm != null)
                .ToList();

            if (Children != null)
            {
                // Computed once before subscribing, so the page starts with the right state.
                TestFailed = CalculateTestFailed();
                foreach (var child in Children)
                {
                    // This is an exact type check, so a subclass of LayoutDataGroupViewModel is
                    // handled as a plain child and its items are not subscribed.
                    if (child.GetType() == typeof(LayoutDataGroupViewModel))
                    {
                        foreach (var item in ((LayoutDataGroupViewModel)child).Items)
                            item.PropertyChanged += ToolPageViewModel_PropertyChanged;
                    }

                    child.PropertyChanged += ToolPageViewModel_PropertyChanged;
                }
            }
        }

        private Func<LayoutItem, bool> IsIncluded(FeatureFlags featureFlags, string accessID)
        {
            return null;
        }

        private void LayoutDataGroupViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
        }

        void ToolPageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTestFailed")
            {
                TestFailed = CalculateTestFailed();
            }
        }

        private bool CalculateTestFailed()
        {
            // Items inside groups are checked first, then the top-level children. Inactive inputs
            // never count: a group holding one active failed item makes the page failed even if
            // the group itself is not.
            foreach (var child in Children)
            {
                if (child.GetType() == typeof(LayoutDataGroupViewModel))
                {
                    foreach (var item in ((LayoutDataGroupViewModel)child).Items)
                    {
                        if (!item.IsInputInactive && item.IsTestFailed)
                            return true;
                    }
                }
            }

            return Children.Where(s => !s.IsInputInactive && s.IsTestFailed).Count() > 0;
        }

        public bool TestFailed
        {
            get
            {
                return _testFailed;
            }
            set
            {
                // Notifies only on an actual change, so repeated recomputes with the same result
                // raise nothing.
                if (_testFailed == value)
                    return;

                _testFailed = value;
                NotifyPropertyChanged("TestFailed");
            }
        }
        public Tool Tool { get { return _Tool; } }
        public ToolViewModel ToolVm { get { return _ToolVm; } }

        public LayoutPage LayoutPage { get { return _LayoutPage; } }
        public IEnumerable<LayoutDataViewModel> Children { get { return _Children; } }

        public IEnumerator<LayoutDataViewModel> GetEnumerator()
        {
            return _Children.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Children.GetEnumerator();
        }

        protected override void OnDispose()
        {
            if (Children == null)
                return;

            // Children are disposed first, and their TestFailed subscriptions are removed
            // afterwards.
            foreach (var child in Children)
            {
                child.Dispose();
            }
            foreach (var child in Children)
            {
                child.PropertyChanged -= ToolPageViewModel_PropertyChanged;
            }
        }
        ~ToolPageViewModel()
        {
            // Records the finalization under the name "~ToolPageViewModel" in DisposedObjectsTest.
            DisposedObjectsTest.Add("~ToolPageViewModel");
        }
    }
}
