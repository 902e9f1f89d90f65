/*
 * Keeps the display state for a single byte cell: the text (printable ASCII as a character,
 * anything else as two-digit hex, or "..."), its font size, tooltip, visibility, highlight and
 * underline opacity. Callers drive it through ResetValue, SetByteValue and SetEllipse, since every
 * property setter is private. Each setter raises PropertyChanged only when its value really
 * changes, so bound views refresh only on real changes. The last byte and an assigned flag are
 * kept between calls so that SetByteValue can tell whether the byte changed and should be
 * highlighted.
 */
using System;
using System.ComponentModel;
using System.Windows;
using BelveTor.Converters;
using BelveTor.Languages;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerBinaryByteViewerControlViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Needed because ResetValue and SetEllipse also set _ByteValue to 0, so without this flag
        /// a real stored 0 could not be told apart from the cleared state.
        /// </summary>
        private bool _ByteValueAssigned = false;
        private byte _ByteValue;
        /// <summary>
        /// Not initialised, so it starts at Visibility.Visible, the enum's zero value, until
        /// ResetValue or another call changes it.
        /// </summary>
        private Visibility _ByteValueVisibility;

        #endregion

        #region INotifyPropertyChanged inmplementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {

                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private string _ByteValueString = "";

        private Visibility _ByteValueHighlightVisibility = Visibility.Collapsed;
        private double _ByteValueUnderlineOpacity = 1;
        private int _ByteValueFontSize = 14;
        private string _ByteValueToolTip = "";
        #endregion

        #region Constructors
        public BannerBinaryByteViewerControlViewModel()
        {

        }
        #endregion

        #region Public methods
        public void ResetValue()
        {
            ByteValueVisibility = Visibility.Collapsed;
            ByteValueHighlightVisibility = Visibility.Collapsed;
            ByteValueString = "";
            ByteValueToolTip = LanguageConverter.ConvertTextKey(TextKey.Empty);
            // The underline is dimmed while the cell is empty; SetByteValue sets it back to 1.
            ByteValueUnderlineOpacity = .35;
            _ByteValue = 0;
            _ByteValueAssigned = false;
        }

        public void SetByteValue(byte value, bool highlightChanges)
        {
            // Redraws when the cell is hidden, the byte differs from the last one, or no byte has
            // been set yet. Example: setting 0x41 twice while visible skips this branch the second
            // time and only clears the highlight below.
            if (ByteValueVisibility == Visibility.Collapsed || _ByteValue != value || !_ByteValueAssigned)
            {


                ByteValueToolTip = LanguageConverter.ConvertTextKey(TextKey.Value_Count_X);
                // Byte 32 gets its own tooltip wording, because a bare space inside quotes would
                // be hard to read.
                if (value == 32) //If value is space, show a space
                {
                    ByteValueString = Convert.ToChar(value).ToString();
                    ByteValueFontSize = 15;
                    ByteValueToolTip = ByteValueToolTip + " ' ' " + LanguageConverter.ConvertTextKey(TextKey.Is_As_ASCII_Character);
                }
                else if (value > 32 && value <= 126) //If value is printable, show character value.
                {
                    ByteValueString = Convert.ToChar(value).ToString();
                    ByteValueFontSize = 15;
                    ByteValueToolTip = ByteValueToolTip + " '" + Convert.ToChar(value).ToString() + "'";
                }
                else //Else show HEX value.
                {
                    ByteValueString = value.ToString("X2");
                    ByteValueFontSize = 14;
                    ByteValueToolTip = ByteValueToolTip + " " + LanguageConverter.ConvertTextKey(TextKey.As_Hex_Value);
                }

                // The decimal and hex lines are added in every branch. For 65 the tooltip ends
                // with "65" and "0x41".
                ByteValueToolTip = ByteValueToolTip + Environment.NewLine + "  " + LanguageConverter.ConvertTextKey(TextKey.Decimal_Value) + " " + value.ToString();
                ByteValueToolTip = ByteValueToolTip + Environment.NewLine + "   " + LanguageConverter.ConvertTextKey(TextKey.Hex) + " 0x" + value.ToString("X2");

                // Highlights only when the caller asks and the byte really changed or was never
                // set. A redraw caused only by the cell being collapsed, with the same value,
                // removes the highlight.
                if (highlightChanges && (_ByteValue != value || !_ByteValueAssigned))
                    ByteValueHighlightVisibility = Visibility.Visible; //MARK IT!
                else
                    ByteValueHighlightVisibility = Visibility.Collapsed;

                ByteValueVisibility = Visibility.Visible;
                ByteValueUnderlineOpacity = 1;
            }
            else if (ByteValueVisibility == Visibility.Visible && _ByteValue == value && _ByteValueAssigned)
            {
                //If value will be the same, remove highlight and make sure is visible.
                ByteValueHighlightVisibility = Visibility.Collapsed;
            }


            // Stored after both branches, so the next call compares against this byte.
            _ByteValue = value;
            _ByteValueAssigned = true;
        }
        public void SetEllipse()
        {
            // Reads the fields directly. The ellipsis is redrawn only if the cell is hidden or
            // shows something else, so calling it again raises no events.
            if (_ByteValueVisibility == Visibility.Collapsed || _ByteValueString != "...")
            {
                // Clearing the assigned flag forces the next SetByteValue to redraw and, if asked,
                // to highlight, even when the byte is 0.
                _ByteValue = 0;
                _ByteValueAssigned = false;
                ByteValueString = "...";
                ByteValueToolTip = LanguageConverter.ConvertTextKey(TextKey.Unknown_Buffer_Limit);
                // The underline opacity is left as it was.
                ByteValueFontSize = 12;
                ByteValueHighlightVisibility = Visibility.Collapsed;


                ByteValueVisibility = Visibility.Visible;
                ByteValueVisibility = Visibility.Visible;
            }

        }
        #endregion

        #region Public Properties
        public string ByteValueString
        {
            get
            {
                return _ByteValueString;
            }
            private set
            {
                // Every setter compares before assigning, so assigning the same value again raises
                // no PropertyChanged event.
                if (value != _ByteValueString)
                {
                    _ByteValueString = value;
                    FirePropertyChanged("ByteValueString");
                }
            }
        }
        public Visibility ByteValueVisibility
        {
            get
            {
                return _ByteValueVisibility;
            }
            private set
            {
                if (_ByteValueVisibility != value)
                {
                    _ByteValueVisibility = value;
                    FirePropertyChanged("ByteValueVisibility");
                }
            }
        }
        public Visibility ByteValueHighlightVisibility
        {
            get
            {
                return _ByteValueHighlightVisibility;
            }
            private set
            {
                if (_ByteValueHighlightVisibility != value)
                {
                    _ByteValueHighlightVisibility = value;
                    FirePropertyChanged("ByteValueHighlightVisibility");
                }
            }
        }
        public double ByteValueUnderlineOpacity
        {
            get
            {
                return _ByteValueUnderlineOpacity;
            }
            private set
            {
                // This is an exact double comparison; the only values assigned in this class are
                // .35 and 1.
                if (_ByteValueUnderlineOpacity != value)
                {
                    _ByteValueUnderlineOpacity = value;
                    FirePropertyChanged("ByteValueUnderlineOpacity");
                }
            }
        }
        public int ByteValueFontSize
        {
            get
            {
                return _ByteValueFontSize;
            }
            private set
            {
                if (_ByteValueFontSize != value)
                {
                    _ByteValueFontSize = value;
                    FirePropertyChanged("ByteValueFontSize");
                }
            }
        }
        public string ByteValueToolTip
        {
            get
            {
                return _ByteValueToolTip;
            }
            private set
            {
                if (_ByteValueToolTip != value)
                {
                    _ByteValueToolTip = value;
                    FirePropertyChanged("ByteValueToolTip");
                }
            }
        }

        #endregion
    }
}
