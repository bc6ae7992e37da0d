/*
 * Inflates deflate data read from an EpkgStream, so reading it yields bytes that are first
 * decrypted and then decompressed.
 */
using System.IO.Compression;

namespace Com.Pelvitia.Lib.Secure.Zip.Streams
{
    /// <summary>
    /// Epkgファイルの圧縮データを展開できるストリーム
    /// </summary>
    internal class EpkgDeflateStream : DeflateStream
    {
        private long _decompressedLength;

        /// <summary>
        /// テンプレート設定
        /// </summary>
        /// <param name="baseStream">圧縮データが含まれたストリーム</param>
        /// <param name="decompressedLength">展開後のデータ長</param>
        /// <since>2.0.0</since>
        internal EpkgDeflateStream(EpkgStream baseStream, long decompressedLength)
            : base(baseStream, CompressionMode.Decompress)
        {
            _decompressedLength = decompressedLength;
        }

        /// <summary>
        /// 展開後のデータ長
        /// </summary>
        /// <since>2.0.0</since>
        public override long Length
        {
            // DeflateStream cannot report a length by itself, so the value given to the
            // constructor is returned as it is. It is not checked against the bytes actually
            // produced.
            get { return _decompressedLength; }
        }
    }
}
