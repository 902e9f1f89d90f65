/*
 * Wraps one layout entry. It holds a parameter editor that the factory creates from the entry's
 * data value, plus the entry's inversion flag. The editor takes the layout item as its language
 * override, can be swapped through ChildVM and is disposed together with this view model.
 */
using System;
using System.Windows;
using BelveTor.Common;
using BelveTor.Model.Layouts;

namespace BelveTor.ViewModel.Parameters
{
	/// <summary>
    /// Summary description for LayoutDataSingleViewModel.
	/// </summary>
    public class LayoutDataSingleViewModel : BelveTor.ViewModel.Parameters.LayoutDataViewModel
	{	
        private ToolParameterViewModel _childVM;

        public LayoutDataSingleViewModel(BelveTor.ViewModel.ToolViewModel toolVM, LayoutData item)
            : base(toolVM, item)
        {
            // The factory returns null for a null value or an XMLFILE type, hence the guard before
            // setting the override.
            _childVM = BelveTor.ViewModel.Parameters.DataValueFactory.CreateToolParameter(toolVM, item.DataValue);

            if (_childVM != null)
                _childVM.LanguageOverride = item.LayoutItem;

            IsInverted = item.IsInverted;
        }

        public ToolParameterViewModel ChildVM 
        {
            get { return _childVM; }
            set
            {
                if (value == _childVM) 
                    return;

                _childVM = value;

                // Raises ChildVM, so bindings on ChildVM are refreshed
                // when this editor is swapped.
                NotifyPropertyChanged("ChildVM");
            }
        }


        public bool IsInverted { get; set; }


        #region Implementation of IDisposable

        public override void Dispose()
        {
            if (_childVM != null)
                _childVM.Dispose();
            _childVM = null;
            base.Dispose();
        }

        #endregion
    }
}
