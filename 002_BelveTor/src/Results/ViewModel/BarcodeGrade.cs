/*
 * Holds a barcode result's overall grade and two QP grades as single characters. Each setter
 * stores a new value and calls NotifyPropertyChanged with the property's name only when the value
 * actually differs.
 */
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    public class BarcodeGrade : ViewModelBase
    {
        /// <summary>
        /// Until set, each grade is '\0', the default char, so assigning '\0' to a new instance
        /// sends no notification.
        /// </summary>
        private char _Overall;
        private char _QP1;
        private char _QP2;

        public char Overall
        {
            get { return _Overall; }
            set
            {
                if (_Overall != value)
                {
                    _Overall = value;
                    NotifyPropertyChanged("Overall");
                }
            }
        }

        public char QP1
        {
            get { return _QP1; }
            set
            {
                if (_QP1 != value)
                {
                    _QP1 = value;
                    NotifyPropertyChanged("QP1");
                }
            }
        }

        public char QP2
        {
            get { return _QP2; }
            set
            {
                if (_QP2 != value)
                {
                    _QP2 = value;
                    NotifyPropertyChanged("QP2");
                }
            }
        }
    }
}
