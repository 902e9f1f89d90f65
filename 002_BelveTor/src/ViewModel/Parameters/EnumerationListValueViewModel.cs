/*
 * Builds the editor view model for an enumeration-list parameter and keeps the value cast to its
 * list type next to the base class's parameter.
 */
using System;
using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    using BelveTor.Model.Layouts;

    public class EnumerationListValueViewModel : ToolParameterViewModel
    {
        private EnumListValue _enumerationListValue;

        public EnumerationListValueViewModel(DataValue parameter)
            : base(parameter)
        {
            // The as-cast yields null for any other value kind, so a mismatched parameter fails
            // here at construction.
            _enumerationListValue = parameter as EnumListValue;

            if (_enumerationListValue == null)
            {
                throw new InvalidOperationException("EnumerationListValueViewModel expected EnumListValue in constructor");
            }
        }
    }
}
