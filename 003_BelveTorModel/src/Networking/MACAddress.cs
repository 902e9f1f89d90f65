using System;
using System.Globalization;
using System.Linq;

namespace BelveTor.Networking
{
    /// <summary>
    /// A network card's hardware address: six bytes, written "00-11-22-AA-BB-CC".
    /// </summary>
    public class MACAddress
    {
        private readonly byte[] _Bytes;

        public MACAddress(byte[] bytes)
        {
            _Bytes = (byte[])bytes.Clone();
        }

        /// <summary>
        /// Reads six hexadecimal parts split by '-' or ':'; null for anything else.
        /// </summary>
        public static MACAddress FromString(string text)
        {
            string[] parts = text == null ? new string[0] : text.Trim().Split('-', ':');
            byte[] bytes = new byte[6];
            if (parts.Length != bytes.Length)
                return null;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(parts[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return new MACAddress(bytes);
        }

        public string Text
        {
            get { return string.Join("-", _Bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture))); }
        }

        /// <summary>Whether both name the same device; false against null.</summary>
        public bool DoesMatch(MACAddress other)
        {
            return Equals(other);
        }

        public override bool Equals(object obj)
        {
            MACAddress other = obj as MACAddress;
            return other != null && other._Bytes.SequenceEqual(_Bytes);
        }

        /// <summary>Whether both name the same device, or both are null.</summary>
        public static bool operator ==(MACAddress left, MACAddress right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(MACAddress left, MACAddress right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
