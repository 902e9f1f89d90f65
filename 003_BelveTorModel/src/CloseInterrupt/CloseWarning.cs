using System;
using BelveTor.Languages;

namespace BelveTor.Model.CloseInterrupt
{
    /// <summary>
    /// Why closing now would lose something: the message shown to the user, whether the user may
    /// close anyway, and what to do (drop the unsaved state) when the user does.
    /// </summary>
    public class CloseWarning
    {
        public CloseWarning(TextKey message, bool allowContinue, Action continueAction = null)
        {
            Message = message;
            AllowContinue = allowContinue;
            ContinueAction = continueAction;
        }

        public TextKey Message { get; private set; }

        public bool AllowContinue { get; private set; }

        public Action ContinueAction { get; private set; }
    }
}
