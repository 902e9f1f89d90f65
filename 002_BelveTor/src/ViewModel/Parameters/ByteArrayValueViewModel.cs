/*
 * Binds a byte-list parameter to the view. Reads and writes go straight to the model's
 * PendingValue, and each edit is checked against the character limit before it is pushed. Model
 * change events are relayed as view property changes through a weak subscription. The constructor
 * requires a ByteArrayValue.
 */
using System.Collections.Generic;
using System.ComponentModel;

using BelveTor.Common.WeakEvents;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    public class ByteArrayValueViewModel:ToolParameterViewModel
    {
        #region Fields

        private readonly ByteArrayValue _byteArrayValue;

        #endregion

        #region Constructors

        public ByteArrayValueViewModel(DataValue parameter)
            : base(parameter)
        {
            _byteArrayValue = parameter as ByteArrayValue;
            if (_byteArrayValue == null)
            {
                throw new System.InvalidOperationException("BannerByteArrayControlViewModel expected ByteArrayValue in constructor");
            }
            Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
        }

        public ByteArrayValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ParameterValue is raised for every model change because it reads PendingValue
            // directly. The model's own property name is then forwarded, except when it is already
            // ParameterValue, so the view is not told twice.
            NotifyPropertyChanged(() => ParameterValue);

            const string propertName = "ParameterValue";
            if (e.PropertyName != propertName)
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        #endregion

        #region Auto Properties

        public List<byte> ParameterValue
        {
            get { return _byteArrayValue.PendingValue; }
            set
            {
                if(Parameter.IsLocked) return;
                // A list that is the same instance as the stored one counts as no change, so an
                // edit made inside the current list is not pushed.
                if (ReferenceEquals(value, ParameterValue)) return;

                if (_byteArrayValue.WithinCharactersLimits((uint) value.Count))
                {
                    _byteArrayValue.PendingValue = value;
                }
                else
                {
                    // A count the limits reject is dropped, and the change is raised so the bound
                    // control goes back to the stored bytes.
                    NotifyPropertyChanged(() => ParameterValue);
                    return;
                }
                PushValueToServer("ParameterValue");
            }
        }

        public string ControlName { get; set; }

        public string BinaryString { get; set; }

        public string Unit { get; set; }

        #endregion

        #region Commands

        #endregion
    }
}
