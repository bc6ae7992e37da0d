/*
 * Presents one entry of an Epkg file as a read-only, seekable stream of decrypted bytes. Positions
 * 0 to Length map onto the base stream, starting at the entry's DataPositionOfSource. The Position
 * setter is the single place that keeps the base stream's seek position and the decryptor's
 * keystream position equal, and Read relies on both moving forward by the same byte count. The
 * auth code is checked in the constructor, so a wrong key fails before any read. Disposing this
 * stream also disposes the base stream.
 */
using System;
using System.IO;

using Com.Pelvitia.Lib.Secure.Zip.Ciphers;
using Com.Pelvitia.Lib.Secure.Zip.Keys;
using Com.Pelvitia.Lib.Secure.Zip.Structure;

namespace Com.Pelvitia.Lib.Secure.Zip.Streams
{
    internal class EpkgStream : Stream
    {
        private Stream _baseStream;

        private long _length;
        private long _position;

        /// <summary>
        /// Absolute offset in the base stream of the entry's first byte; logical position p reads
        /// from this offset plus p.
        /// </summary>
        private long _startPositionOfBase;

        private ZipAesDecryptor _decryptor;

        private bool _disposed;

        /// <summary>
        /// テンプレートの設定
        /// </summary>
        /// <param name="baseStream">Epkgファイルのストリーム</param>
        /// <param name="dataEntry">ファイルの情報</param>
        /// <param name="appKey">鍵</param>
        /// <since>2.0.0</since>
        public EpkgStream(Stream baseStream, DataEntry dataEntry, AppKey appKey)
        {
            _baseStream = baseStream;

            // Reads are clamped to this many bytes from the entry start.
            _length = (long)dataEntry.DataLength;
            _position = 0;

            _startPositionOfBase = (long)dataEntry.DataPositionOfSource;

            _decryptor = new ZipAesDecryptor(appKey, new Salt(dataEntry.Salt));
            _decryptor.ValidateAuthCode(dataEntry.AuthCode);

            _disposed = false;

            // Seeks the base stream to the entry start and sets the decryptor's position to 0.
            this.Position = 0L;
        }

        /// <summary>
        /// 外部から呼び出し不可
        /// </summary>
        /// <since>2.0.0</since>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // 親クラスのDisposeを実行
                    base.Dispose(disposing);

                    if (_baseStream != null)
                    {
                        _baseStream.Dispose();
                    }
                }

                _baseStream = null;
                _decryptor = null;
                _disposed = true;
            }
        }

        /// <summary>
        /// 展開後のデータ長
        /// </summary>
        /// <since>2.0.0</since>
        public override long Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// 破棄されていない限り読み込み可能
        /// </summary>
        /// <since>2.0.0</since>
        public override bool CanRead
        {
            get
            {
                if (_disposed || _baseStream == null)
                {
                    return false;
                }
                return _baseStream.CanRead;
            }
        }

        /// <summary>
        /// 書き込みは不可能
        /// </summary>
        /// <since>2.0.0</since>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 可能
        /// </summary>
        /// <since>2.0.0</since>
        public override bool CanSeek
        {
            get
            {
                // Always true, but Position and Seek call Seek on the base stream, so that stream
                // must itself support seeking.
                return true;
            }
        }

        public override void Flush()
        {

        }

        public override long Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("Resource was disposed.");
                }
                // The decryptor and the base stream are moved together; if only one of them moved,
                // later bytes would be XORed with the wrong keystream.
                _position = value;
                _decryptor.Position = value;
                _baseStream.Seek(_startPositionOfBase + value, SeekOrigin.Begin);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Resource was disposed.");
            }
            // Clamps the read to the bytes left in the entry. With length 100, position 90 and
            // count 32, at most 10 bytes are read; at or past the end, it returns 0.
            count = (int)Math.Min(count, _length - this._position);
            if (count <= 0) return 0;

            int bytesRead = _baseStream.Read(buffer, offset, count);
            if (bytesRead < 0)
            {
                return 0;
            }

            // The decryptor advances itself by the same bytesRead inside Decrypt, so it stays
            // aligned with _position and the base stream even after a short read.
            _position += bytesRead;
            try
            {
                _decryptor.Decrypt(buffer, offset, bytesRead);
            }
            catch (CryptException ex)
            {
                // Decryption failures come out as IOException, the usual Stream error type, with
                // the original exception kept as the inner exception.
                throw new IOException("DataEntry decryption failed.", ex);
            }

            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Every origin goes through the Position setter, so seeking also re-aligns the
            // decryptor. No range check is made, and a position past Length makes Read return 0.
            switch (origin)
            {
                case SeekOrigin.Begin:
                    this.Position = offset;
                    break;
                case SeekOrigin.Current:
                    this.Position += offset;
                    break;
                case SeekOrigin.End:
                    this.Position = this._length + offset;
                    break;
            }

            return this.Position;
        }

        /// <summary>
        /// 呼び出されず
        /// </summary>
        /// <since>2.0.0</since>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 呼び出されず
        /// </summary>
        /// <since>2.0.0</since>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
