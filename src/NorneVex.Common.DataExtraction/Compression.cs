/*
 * Wraps GZip compression of byte arrays and strings, with Base64 and UTF-8 helpers on top. Strings
 * go UTF-8 → gzip → Base64 through CompressMemory. The reverse path goes Base64 → gunzip → UTF-8
 * through DeCompressMemory, which returns its input unchanged when that input cannot be gunzipped.
 */
using System.Text;
using System.IO.Compression;
using System.IO;
using System;

namespace NorneVex.Common.DataExtraction
{
    internal static class Compression
    {
        public static byte[] CompressMemory(byte[] bytes)
        {
            var stream = new MemoryStream();
            GZipStream gzStream = null;

            try
            {

                gzStream = new GZipStream(stream, CompressionMode.Compress);
                gzStream.Write(bytes, 0, bytes.Length);



            } finally
            {
                if (gzStream != null)
                    gzStream.Close();
            }
            // ToArray is read only after the finally block has closed the gzip stream, because
            // closing flushes the last compressed block and the gzip trailer; MemoryStream.ToArray
            // still works on a closed stream.
            var cBytes = stream.ToArray();
            stream.Close();
            stream.Dispose();


            return cBytes;
        }
        
        public static string CompressToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(CompressMemory(bytes));
        }

        public static byte[] DeCompressMemory(byte[] bytes)
        {
            var inStream = new MemoryStream(bytes);
            var outStream = new MemoryStream();
            GZipStream zipStream = null;
            try
            {
                zipStream = new GZipStream(inStream, CompressionMode.Decompress);
                var buffer = new byte[512];
                // Copies in 512-byte chunks until Read returns 0; for 1300 bytes of output that is
                // reads of 512, 512 and 276 bytes.
                while (true)
                {
                    var bytesRead = zipStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                        break;
                    outStream.Write(buffer, 0, bytesRead);
                }
            }
            catch
            {
                // Any exception lands here, not only a bad gzip header, and whatever was already
                // written to the output stream is discarded.
                return bytes; // this happens, whe the bytes are not gzipped, we skip it...
            }
            finally
            {
                if (zipStream != null)
                    zipStream.Close();
            }
            return outStream.ToArray();
        }

        public static byte[] DecompressFromBase64(string base64string)
        {
            var bytes = Convert.FromBase64String(base64string);
            return DeCompressMemory(bytes);

        }

        public static string DecompressStringFromBase64(string base64string)
        {
            return DecompressFromBase64(base64string).ByteArrayToUTF8Str();
        }

        public static string CompressStringToBase64(string s)
        {
            var bytes = s.StrToByteArray(Encoding.UTF8);
            var str = CompressToBase64(bytes);
            // For inputs over 1,000,000 UTF-8 bytes, the array reference is dropped and a full
            // garbage collection is forced before the Base64 string is returned.
            if (bytes.Length > 1000000)
            {
                bytes = null;
                GC.Collect();
            }

            return str;
        }
    }
}
