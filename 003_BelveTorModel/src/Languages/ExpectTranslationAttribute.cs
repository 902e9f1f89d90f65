using System;

namespace BelveTor.Languages
{
    /// <summary>
    /// Marks an enum whose members are shown to the user: each member has a text under the key
    /// made from "enum full name.member name" (see Translation.XmlId2TextKeyName).
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class ExpectTranslationAttribute : Attribute
    {
    }
}
