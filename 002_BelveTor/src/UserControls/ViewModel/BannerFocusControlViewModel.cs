/*
 * View model for a banner focus control: it extends the layout data view model and wraps the
 * aggregate's "FocusNumber" entry in an integer value view model. That wrapper is exposed through
 * ValueViewModel, which raises change notification when replaced.
 */
using System;
using System.Linq.Expressions;
using log4net;
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Layouts;
using BelveTor.ViewModel;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerFocusControlViewModel : LayoutDataViewModel , IDisposable
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private LayoutDataAggregateValue _aggregateValue;
        private Integer32ValueViewModel _valueViewModel;
        #endregion Fields

        #region Constructors
        public BannerFocusControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
            // The cast throws InvalidCastException if the "FocusNumber" entry is not a LayoutData.
            _valueViewModel = new Integer32ValueViewModel((LayoutData)layoutDataAggregate["FocusNumber"]);
        }
        #endregion Constructors

        #region Properties

        public Integer32ValueViewModel ValueViewModel
        {
            get
            {
                return _valueViewModel;
            }
            set
            {
                // Notification fires only for a different value, so assigning the current one
                // again raises nothing.
                if (this._valueViewModel != value)
                {
                    this._valueViewModel = value;
                    NotifyPropertyChanged(() => ValueViewModel);
                }
            }
        }
        #endregion Properties
    }
}
