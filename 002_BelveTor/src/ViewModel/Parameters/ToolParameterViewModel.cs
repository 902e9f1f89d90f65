using BelveTor.Converters;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// Base of the editors of one data value of a tool: holds the value, the name the layout
    /// gives it in place of the value's own, and sends edits to the sensor.
    /// </summary>
    public class ToolParameterViewModel : ViewModelBase
    {
        private bool _isVisible = true;

        /// <summary>
        /// For an editor shown before it has a value (in a designer); Parameter stays null.
        /// </summary>
        protected ToolParameterViewModel()
        {
        }

        public ToolParameterViewModel(DataValue parameter)
        {
            Parameter = parameter;
        }

        public DataValue Parameter { get; private set; }

        /// <summary>
        /// The layout's name for the value; null shows the value's own name.
        /// </summary>
        public ILanguageResource LanguageOverride { get; set; }

        /// <summary>
        /// The value as one line of text, shown with the parameter's name.
        /// </summary>
        public virtual string Summary
        {
            get { return Parameter.PendingValueText; }
        }

        public virtual string Units
        {
            get { return ""; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value); }
        }

        /// <summary>
        /// Sends the pending value to the sensor and tells the view the summary, and the edited
        /// property when named, changed.
        /// </summary>
        protected void PushValueToServer(string propertyName = null)
        {
            Parameter.PushValueToServer();
            if (propertyName != null)
                NotifyPropertyChanged(propertyName);
            NotifyPropertyChanged("Summary");
        }
    }
}
