/*
 * Connects a DIO definition parameter to the view and can hold edits back. A write goes to the
 * model's PendingValue and is pushed to the server at once, unless HoldChanges is on; in that case
 * the push waits until HoldChanges turns off. Model changes reach the view only when the
 * PendingValue property changes.
 */
using System.Reflection;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    using log4net;
    using System.ComponentModel;

    public class DIO_DefinitionValueViewModel : ToolParameterViewModel
    {
        #region Fields

        private readonly DIO_DefinitionValue _dio_definitionValue;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 

        #endregion

        #region Constructors

        public DIO_DefinitionValueViewModel(DataValue parameter)
            : base(parameter)
        {
            _dio_definitionValue = parameter as DIO_DefinitionValue;
            if (_dio_definitionValue == null)
            {
                throw new System.InvalidOperationException("DIO_DefinitionValueViewModel expected DIO_DefinitionValue in contructor");
            }

            Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {
                NotifyPropertyChanged(() => ParameterValue);
            }
        }

        #endregion

        #region Auto Properties

        public DIO_DefinitionValue.DioDefinition ParameterValue
        {
            get { return _dio_definitionValue.PendingValue; }
            set
            {
                if (Parameter.IsLocked) return;
                // An equal value returns here, before any logging or pushing.
                if (value == ParameterValue) return;
                Log.DebugFormat("{0}.ParameterValue.Set: {1}", Parameter.TextID, value);
                // A value that WithinLimits rejects leaves PendingValue unchanged, and the steps
                // after it still run.
                if (_dio_definitionValue.WithinLimits(value)) _dio_definitionValue.PendingValue = value;
                // While the hold is on, only a flag records the edit. The push made on release
                // sends whatever PendingValue holds at that moment.
                if (HoldChanges) { _holdChangesPending = true; return; }
                PushValueToServer("ParameterValue");
            }
        }

        bool _holdChanges = false;
        bool _holdChangesPending = false;

        public bool HoldChanges
        {
            get
            {
                return _holdChanges;
            }
            set
            {
                if (Set(() => HoldChanges, ref _holdChanges, value))
                {
                    // Releasing the hold pushes once, however many edits were held: for example,
                    // three edits while held produce one push when HoldChanges goes false. Turning
                    // the hold on does nothing more than store the flag.
                    if (_holdChangesPending && !value)
                    {
                        PushValueToServer("ParameterValue");
                        _holdChangesPending = false;
                    }
                }
            }
        }
        #endregion

        #region Commands
        #endregion
    }
}
