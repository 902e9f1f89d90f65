using System;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.UserProfiles
{
    /// <summary>
    /// One feature of a user profile (its group and function) and what each user class may do
    /// with it.
    /// </summary>
    public class Profile
    {
        public Profile(EnumerationEntry group, EnumerationEntry function)
        {
            Group = group;
            Function = function;
        }

        public EnumerationEntry Group { get; private set; }

        public EnumerationEntry Function { get; private set; }

        private USER_CLASS_STATE _FullState, _HighState, _MediumState, _LowState, _MonitorState;

        /// <summary>
        /// Called when a state is changed, so the profile knows it has unsaved edits.
        /// </summary>
        internal Action Changed;

        public USER_CLASS_STATE FullState
        {
            get { return _FullState; }
            set { _FullState = value; OnChanged(); }
        }

        public USER_CLASS_STATE HighState
        {
            get { return _HighState; }
            set { _HighState = value; OnChanged(); }
        }

        public USER_CLASS_STATE MediumState
        {
            get { return _MediumState; }
            set { _MediumState = value; OnChanged(); }
        }

        public USER_CLASS_STATE LowState
        {
            get { return _LowState; }
            set { _LowState = value; OnChanged(); }
        }

        public USER_CLASS_STATE MonitorState
        {
            get { return _MonitorState; }
            set { _MonitorState = value; OnChanged(); }
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed();
        }
    }
}
