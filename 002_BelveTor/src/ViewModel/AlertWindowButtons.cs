using System.Collections.Generic;
using BelveTor.Languages;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// The buttons of an alert window (AlertWindowViewModel.Buttons): a button added without a
    /// result closes the window with none (null).
    /// </summary>
    public static class AlertWindowButtons
    {
        public static void Add(this Dictionary<TextKey, object> buttons, TextKey button)
        {
            buttons.Add(button, null);
        }
    }
}
