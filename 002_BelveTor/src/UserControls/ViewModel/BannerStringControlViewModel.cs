#region Using Directives

using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

using BelveTor.Model.Layouts;

using System;
using System.Linq;
using System.Text;
#endregion // Using Directives

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// View model for the string-compare editor (ViewType "StringCompare"). The compare string is
    /// kept on the sensor as UTF-16 little-endian bytes, two a character, with a mask of ASCII '0'
    /// and '1' bytes beside it. In the editor the string is text: printable ASCII characters stand
    /// as themselves, any other character as \xHH (up to 0xFF) or \uHHHH, and a backslash is
    /// doubled only where it would otherwise start such an escape.
    /// </summary>
    public class BannerStringControlViewModel : LayoutDataViewModel
    {
        #region Private Members

        private string _compareString;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Class constructor accepting a reference to the containing tool ViewModel and the model
        /// LayoutDataAggregate holding the compare string and its mask.
        /// </summary>
        /// <param name="toolVm">A reference to the containing tool ViewModel</param>
        /// <param name="layoutDataAggregate">The aggregate with the "CompareString" and "CompareMask" values</param>
        public BannerStringControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            CompareByteArray = new ByteArrayValueViewModel(layoutDataAggregate["CompareString"]);
            CompareMask = new ByteArrayValueViewModel(layoutDataAggregate["CompareMask"]);

            var bytes = CompareByteArray.ParameterValue;
            _compareString = bytes == null ? "" : FromStream(bytes.ToArray());
        }

        #endregion // Constructor / Destructor

        #region Public Properties

        /// <summary>
        /// The compare string's bytes as the sensor keeps them; the editor commits to it on Apply,
        /// Return and on leaving the text box.
        /// </summary>
        public ByteArrayValueViewModel CompareByteArray { get; private set; }

        /// <summary>
        /// One ASCII '0' (compared) or '1' (masked) a character of the compare string.
        /// </summary>
        public ByteArrayValueViewModel CompareMask { get; private set; }

        /// <summary>
        /// The compare string as the editor shows it, escapes included. Setting it sends nothing
        /// to the sensor.
        /// </summary>
        public string CompareString
        {
            get { return _compareString; }
            set { Set(ref _compareString, value); }
        }

        #endregion // Public Properties

        #region Instance methods

        /// <summary>
        /// The editor's text as UTF-16 little-endian bytes: \xHH and \uHHHH give the character
        /// with that code, a doubled backslash gives one backslash, and any other backslash stays
        /// as it is.
        /// </summary>
        public byte[] ToStream(string text)
        {
            var characters = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '\\' && IsEscapeAt(text, i + 1, 'x', 2))
                {
                    characters.Append((char)Convert.ToByte(text.Substring(i + 2, 2), 16));
                    i += 4;
                }
                else if (text[i] == '\\' && IsEscapeAt(text, i + 1, 'u', 4))
                {
                    characters.Append((char)Convert.ToUInt16(text.Substring(i + 2, 4), 16));
                    i += 6;
                }
                else if (text[i] == '\\' && i + 1 < text.Length && text[i + 1] == '\\')
                {
                    characters.Append('\\');
                    i += 2;
                }
                else
                {
                    characters.Append(text[i]);
                    i++;
                }
            }

            var stream = new byte[characters.Length * 2];
            for (int c = 0; c < characters.Length; c++)
            {
                stream[2 * c] = (byte)characters[c];
                stream[2 * c + 1] = (byte)(characters[c] >> 8);
            }
            return stream;
        }

        /// <summary>
        /// The editor's text for UTF-16 little-endian bytes; the reverse of ToStream. A lone last
        /// byte is shown as \xHH.
        /// </summary>
        public static string FromStream(byte[] stream)
        {
            var characters = new char[(stream.Length + 1) / 2];
            for (int c = 0; c < characters.Length; c++)
            {
                int high = 2 * c + 1 < stream.Length ? stream[2 * c + 1] : 0;
                characters[c] = (char)(stream[2 * c] | (high << 8));
            }

            var text = new StringBuilder(characters.Length);
            for (int c = 0; c < characters.Length; c++)
            {
                char character = characters[c];
                if (character == '\\')
                {
                    // Doubled only where the text after it would read as an escape or a backslash.
                    var rest = new string(characters, c + 1, Math.Min(5, characters.Length - c - 1));
                    bool startsEscape = rest.Length > 0 && (!IsPrintable(rest[0]) || rest[0] == '\\');
                    text.Append(startsEscape || IsEscapeAt(rest, 0, 'x', 2) || IsEscapeAt(rest, 0, 'u', 4) ? @"\\" : @"\");
                }
                else if (IsPrintable(character))
                {
                    text.Append(character);
                }
                else if (character <= 0xFF)
                {
                    text.Append(@"\x").Append(((int)character).ToString("X2"));
                }
                else
                {
                    text.Append(@"\u").Append(((int)character).ToString("X4"));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// True when every character of the text is a hexadecimal digit (either case).
        /// </summary>
        public static bool IsOnlyHexInString(string text)
        {
            return text.All(Uri.IsHexDigit);
        }

        private static bool IsPrintable(char character)
        {
            return character >= ' ' && character <= '~';
        }

        /// <summary>
        /// True when the text holds the escape letter at index, followed by that many hex digits.
        /// </summary>
        private static bool IsEscapeAt(string text, int index, char letter, int digits)
        {
            return index + digits < text.Length && text[index] == letter
                && IsOnlyHexInString(text.Substring(index + 1, digits));
        }

        #endregion // Instance methods
    }
}
