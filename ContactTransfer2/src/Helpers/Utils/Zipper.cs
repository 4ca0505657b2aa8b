/*
 * Zip and Unzip are inverses: text becomes UTF-8 bytes and goes through GZip, then back again.
 * ReceiveBinary unzips stored files with Unzip.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ContactTransfer2.Helpers.Utils
{
    /// <summary>
    /// Compresses the text of a transfer (GZip over UTF-8) and restores it.
    /// </summary>
    public static class Zipper
    {
        public static byte[] Zip(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // ToArray runs only after the GZipStream is disposed, because disposing writes the
                // last compressed block and footer. Reading any earlier gives truncated data.
                return output.ToArray();
            }
        }

        /// <summary>
        /// Input that isn't GZip throws here, and ReceiveBinary catches and logs that.
        /// </summary>
        public static string Unzip(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
