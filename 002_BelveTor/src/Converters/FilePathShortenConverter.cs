using System;
using System.Windows.Data;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

namespace BelveTor.Converters
{
    public class FilePathShortenConverter : IMultiValueConverter
    {
        /// <summary>
        /// Shortens "C:\blabla.txt" to "C:\del...la.txt" if it is too long
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // get values
            var filePath = values[0] as string;
            // Only the font family name is used here; font style besides bold is not applied.
            var fontFamily = values[1] as string; // ignores TargetType Font
            var fontSize = (double)values[2];
            var fontWeight = (System.Windows.FontWeight)values[3];
            var maxWidth = (double)values[4];

            // convert to pt 
            fontSize = fontSize * 72 / 96; // convert to points

            // check font style
            bool isBold = fontWeight.ToString().ToLowerInvariant().Contains("bold");

            // create font object
            var font = new Font(fontFamily,  (int)fontSize, isBold ? FontStyle.Bold : FontStyle.Regular);

            // return if path is null
            if (filePath == null) return null;

            // return shorten version
            string shortText = GetCompactedString(filePath, font, (int)maxWidth);
            return shortText;

        }

        /// <summary>
        /// The measurement runs with PathEllipsis and ModifyString, so the ellipsis keeps the file
        /// name end of the path.
        /// </summary>
        public static string GetCompactedString(string stringToCompact, Font font, int maxWidth)
        {
            // A copy is made because ModifyString writes into the string's buffer in place; the
            // caller's string stays untouched.
            string retString = string.Copy(stringToCompact);

            // Height 0 leaves only the width as the fitting limit.
            Size proposedSize = new Size(maxWidth, 0);
            TextFormatFlags flags = TextFormatFlags.ModifyString
                                  | TextFormatFlags.PathEllipsis;

            // You can edit the string if it needs shortening
            TextRenderer.MeasureText(retString, font, proposedSize, flags);

            //if the string had to be shortened then it will stop at
            //the first invalid character i.e. \0
            if (retString.IndexOf('\0') > 0)
            {
                retString = retString.Substring(0, retString.IndexOf('\0'));
            }

            return retString;
            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }   // end of class FilePathShortenConverter


}   // end of namespace BelveTor.Converters
