using System.Collections.Generic;
using System.Text;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Hexadecimal text for byte blocks; and keeps a value's text on one field of a command line: '%', tab, CR, LF and '=' are written
    /// as %25, %09, %0D, %0A and %3D.
    /// </summary>
    public static class ValueText
    {
        /// <summary>
        /// Bytes as two upper-case hexadecimal digits each.
        /// </summary>
        public static string ToHex(IEnumerable<byte> bytes)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in bytes)
            {
                text.Append(b.ToString("X2"));
            }
            return text.ToString();
        }

        public static byte[] FromHex(string text)
        {
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = System.Convert.ToByte(text.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        public static string Escape(string text)
        {
            StringBuilder escaped = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '%' || c == '\t' || c == '\r' || c == '\n' || c == '=')
                {
                    escaped.Append('%').Append(((int)c).ToString("X2"));
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }

        public static string Unescape(string text)
        {
            StringBuilder plain = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '%' && i + 2 < text.Length)
                {
                    plain.Append((char)System.Convert.ToInt32(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    plain.Append(text[i]);
                }
            }
            return plain.ToString();
        }
    }
}
