using System.ComponentModel;
using System.Globalization;
using BelveTor.Model.Dictionary;
using BelveTor.Services;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// One choice of the output a logic tool drives: a discrete I/O line with the meaning it is
    /// set up for, or, without a line, "none". A line is enabled for logic when it is set up as a
    /// general output; "none" always is.
    /// </summary>
    public class DIO_InfoVM : INotifyPropertyChanged
    {
        public const string GENERAL_OUTPUT = "Output_General";

        private readonly EnumerationSet _Meanings;
        private ushort _Meaning;
        private string _IO;

        public event PropertyChangedEventHandler PropertyChanged;

        public DIO_InfoVM(EnumerationSet meanings)
        {
            _Meanings = meanings;
        }

        public DIO_InfoVM(DIO_Info dio_info, EnumerationSet meanings)
            : this(meanings)
        {
            DIO_info = dio_info;
            IO = dio_info.IONumber.ToString(CultureInfo.InvariantCulture);
            Meaning = dio_info.Definition.ActualValue.Meaning;
            dio_info.Definition.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ActualValue")
                    Meaning = dio_info.Definition.ActualValue.Meaning;
            };
        }

        public DIO_Info DIO_info { get; private set; }

        /// <summary>The line's number ("3"); null for "none".</summary>
        public string IO
        {
            get { return _IO; }
            set
            {
                _IO = value;
                FirePropertyChanged("IO");
                FirePropertyChanged("Enabled");
            }
        }

        /// <summary>The numeric ID of the line's meaning in the "DIO_Meaning" set.</summary>
        public ushort Meaning
        {
            get { return _Meaning; }
            set
            {
                if (_Meaning == value)
                    return;
                _Meaning = value;
                FirePropertyChanged("Meaning");
                FirePropertyChanged("Enabled");
            }
        }

        public bool Enabled
        {
            get
            {
                if (_IO == null)
                    return true;
                EnumerationEntry meaning = _Meanings == null ? null : _Meanings.Find(m => m.NumericID == _Meaning);
                return meaning != null && meaning.TextID == GENERAL_OUTPUT;
            }
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
