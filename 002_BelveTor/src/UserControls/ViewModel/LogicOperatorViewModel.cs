/*
 * Exposes the logic tool's "Operator" layout item as an enumeration view model, along with the
 * text key and fallback text used to label it, and throws at construction when that item is
 * absent.
 */
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class LogicOperatorViewModel : LayoutDataViewModel, ILanguageResource
    {
        #region Public Properties

        public EnumerationValueViewModel OperatorVM { get; private set; }
        
        public string TextKeyName { get; private set; }

        public string TextFallbackValue { get; private set; }

        #endregion Public Properties

        #region Constructor

        public LogicOperatorViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            LayoutDataAggregateValue value = layoutDataAggregate["Operator"];
            if (value == null)
            {
                throw new System.Exception("Missing layout item <Operator>");
            }
            OperatorVM = new EnumerationValueViewModel(value);
            // The text key comes from the Operator item's layout item, while the fallback text
            // comes from the base class's LayoutData layout item.
            TextKeyName = value.LayoutItem.TextKeyName;
            TextFallbackValue = LayoutData.LayoutItem.TextFallbackValue;          
        }
        #endregion Constructor
    }
}
