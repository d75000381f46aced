/*
 * Compresses and decompresses byte arrays in the GZip format through System.IO.Compression,
 * entirely in memory; Gzip and UnGzip are extension-method forms that hand straight to Compress
 * and Decompress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace Core.Gzip
{
    public static class GZip
    {
        /// <summary>
        /// 壓縮回傳
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] Gzip(this byte[] bytes)
        {
            // An empty array still yields a small non-empty GZip header and footer.
            return Compress(bytes);
        }

        /// <summary>
        /// 解壓回傳
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] UnGzip(this byte[] bytes)
        {
            return Decompress(bytes);
        }

        /// <summary>
        /// 将传入的二进制字符串资料以GZip演算法压缩
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream stream = new GZipStream(ms, CompressionLevel.Fastest))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                // Disposing the GZipStream first writes its final block and footer into ms, so
                // reading ms before that would give truncated output; ToArray still works after
                // the stream closes ms.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 将传入的二进制字符串资料以GZip算法解压缩
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] bytes)
        {
            // Input that is not GZip data makes the read throw InvalidDataException.
            using (MemoryStream s = new MemoryStream(bytes))
            using (MemoryStream d = new MemoryStream())
            {
                using (GZipStream stream = new GZipStream(s, CompressionMode.Decompress))
                {
                    stream.CopyTo(d);
                }
                // The result is the fully expanded original bytes, however large.
                return d.ToArray();
            }
        }
    }
}
