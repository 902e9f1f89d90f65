/*
 * An abstract base for one row in a results list: it keeps a string Id and leaves storing or
 * clearing the typed value to subclasses through SetValue and ClearValue.
 */
using BelveTor.Model.Common;
namespace BelveTor.ViewModel
{
    public abstract class ResultsListItemViewModel<T> : ViewModelBase
    {
        /// <summary>
        /// An em dash shown as the Id of a cleared row.
        /// </summary>
        public const string OmittedString = "—";

        private string _Id;
        public string Id
        {
            get { return _Id; }
            set { Set(ref _Id, value, "Id"); }
        }

        public void Set(int id, T value, TransformSettings transSettings)
        {
            // transformSettings is stored before SetValue runs, so a subclass can use the new
            // settings while converting the value.
            transformSettings = transSettings;
            Id = id.ToString();
            SetValue(value);
        }

        protected abstract void SetValue(T value);

        public void Clear()
        {
            // Clear leaves transformSettings as it was and changes only the Id and the value.
            Id = OmittedString;
            ClearValue();
        }

        protected abstract void ClearValue();
    }
}
