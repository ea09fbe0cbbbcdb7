using System;
using System.Text;

namespace NorneVex.Common.DataExtraction
{
    static class StringExt
    {
        /// <summary>
        /// Codes a StringToEncode into a byte array.
        /// ASCII encoding is the default
        /// if no encoding is passed
        /// </summary>
        /// <param name="StringToEncode">String to encode into </param>
        /// <param name="DestEncoding">Encoding format as an instance of Encoding</param>
        public static Byte[] StrToByteArray(this string StringToEncode, Encoding DestEncoding)
        {
            // A null string gives null rather than an exception, so callers must check the result.
            if (StringToEncode == null)
                return null;

            // A null encoding falls back to ASCII, which turns every character above 127 into '?'.
            if (DestEncoding == null)
                DestEncoding = new ASCIIEncoding();


            return DestEncoding.GetBytes(StringToEncode);
        }

        /// <summary>
        /// Converts a byte array into a string
        /// </summary>
        /// <param name="bytes">byte array to encode String from</param>
        /// <param name="DestEncoding">Encoding to use. ASCII if no encoding is specified</param>
        public static String ByteArrayToString(byte[] bytes, Encoding DestEncoding)
        {
            // A null array throws here, because Length is read before any check; the Unicode and
            // UTF-8 wrappers below test for null first.
            return ByteArrayToString(bytes, bytes.Length, DestEncoding);
        }

        /// <summary>
        /// Converts a byte array into a string
        /// </summary>
        /// <param name="bytes">byte array to encode String from</param>
        /// <param name="len">byte array length to process</param>
        /// <param name="DestEncoding">Encoding to use. ASCII if no encoding is specified</param>
        public static String ByteArrayToString(byte[] bytes, int len, Encoding DestEncoding)
        {
            if (DestEncoding == null)
                DestEncoding = new ASCIIEncoding();

            // Decoding always starts at index 0, and len must not exceed bytes.Length, or
            // GetString throws.
            return DestEncoding.GetString(bytes, 0, len);
        }


        #region UNICODE SECTION

        /// <summary>
        /// Converts a string into a Unicode Encoded Byte Array
        /// </summary>
        public static Byte[] UnicodeStrToByteArray(string StringToEncode)
        {
            // UnicodeEncoding is UTF-16 little-endian with no byte order mark from GetBytes, so
            // "AB" gives 4 bytes.
            return StrToByteArray(StringToEncode, new System.Text.UnicodeEncoding() );  
        }

        /// <summary>
        /// Converts Unicode Byte array to a string - useful for 
        /// turning MemoryStream.ToArray() result into a string!
        /// </summary>
        public static String ByteArrayToUnicodeStr(byte[] data)
        {
            if (data != null)
                return ByteArrayToUnicodeStr(data, data.Length);

            return null;
        }

        /// <summary>
        /// Converts Unicode Byte array to a string - useful for 
        /// turning MemoryStream.ToArray() result into a string!
        /// </summary>
        public static String ByteArrayToUnicodeStr(byte[] data, int len)
        {
            if (data != null)
                return ByteArrayToString(data, len, new System.Text.UnicodeEncoding() );

            return null;
        }
        #endregion

        #region UTF8 SECTION

        /// <summary>
        /// Converts utf8 Byte array to a string - useful for 
        /// turning MemoryStream.ToArray() result into a string!
        /// </summary>
        public static String ByteArrayToUTF8Str(this byte[] data)
        {
            // GetString keeps a leading UTF-8 byte order mark as the character U+FEFF; remove it
            // first with DeleteUTF8Bytes if the data may carry one.
            if (data != null)
                return ByteArrayToString(data, new System.Text.UTF8Encoding() );

            return null;
        }

        /// <summary>
        /// Converts utf8 Byte array to a string - useful for 
        /// turning MemoryStream.ToArray() result into a string!
        /// </summary>
        public static String ByteArrayToUTF8Str(byte[] data, int len)
        {
            if (data != null)
                return ByteArrayToString(data, len, new System.Text.UTF8Encoding());

            return null;
        }

        /// <summary>
        /// Converts a StringToEncode into a UTF8 encoded byte stream
        /// </summary>
        public static byte[] UTF8StrToByteArray(string StringToEncode)
        {
            if (StringToEncode != null)
                return StrToByteArray(StringToEncode, new System.Text.UTF8Encoding());

            return null;
        }

        /// <summary>
        /// Checks if the byte array starts with the three utf8 encoding bytes, 
        /// => if this is the case it deletes them.
        /// </summary>
        /// <param name="data">byte array to check</param>
        public static byte[] DeleteUTF8Bytes(byte[] data)
        {
            int pos = 0;
            // Null and arrays shorter than three bytes come back unchanged.
            if (data == null || data.Length < 3)
                return data;
            else if (data[0] == 239 &&
                     data[1] == 187 &&
                     data[2] == 191)
                pos = 3;

            if (pos > 0)
            {
                // A 5-byte array that starts with the three bytes gives a new 2-byte array.
                var result = new byte[data.Length - pos];
                Buffer.BlockCopy(data, pos, result, 0, data.Length - pos);
                return result;
            }

            // Without the three bytes the same instance comes back, not a copy, so changes to the
            // result also change the input.
            return data;
        }
        #endregion
    }
}
