/*
 * Wraps a UnitsType value so its string form is whatever LanguageConverter.ConvertEnum returns for
 * it.
 */
using BelveTor.Model.Common;
using BelveTor.Converters;
using System;

namespace BelveTor.SystemSettings.ViewModel
{
    public class UnitsUnit
    {
        public UnitsType Type{ get; set; }

        public override string ToString()
        {
            return LanguageConverter.ConvertEnum(Type);
        }
    }
}
