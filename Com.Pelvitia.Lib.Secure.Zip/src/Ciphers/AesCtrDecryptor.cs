/*
 * Decrypts data in AES counter mode. AES-ECB encryption of numbered counter blocks gives a
 * keystream, which is XORed over the data, so any position can be decrypted without reading what
 * comes before it. Position and the counter/offset pair are two views of one state, and each
 * Decrypt call moves that state forward by the bytes it processed.
 */
using System.Security.Cryptography;

namespace Com.Pelvitia.Lib.Secure.Zip.Ciphers
{
    internal class AesCtrDecryptor : IDecryptor
    {
        private const int AES_BLOCK_SIZE = 16;

        private Aes _aes;
        private ICryptoTransform _encryptor;
        private byte[] _key;

        /// <summary>
        /// Number of the current 16-byte block; it starts at 1 for position 0.
        /// </summary>
        private long _counter;

        /// <summary>
        /// 現在のブロック内での読み込み済みバイト数
        /// </summary>
        private int _offsetInBlock;

        public AesCtrDecryptor(byte[] key)
        {
            _aes = Aes.Create();
            _aes.Mode = CipherMode.ECB;
            _aes.Key = key;
            _encryptor = _aes.CreateEncryptor(key, null);
            _key = key;
            this.Position = 0L;
        }

        public long Position
        {
            get
            {
                return (_counter - 1L)*AES_BLOCK_SIZE + _offsetInBlock;
            }
            set
            {
                // Example: value 37 gives counter 37/16+1 = 3 and in-block offset 5.
                _counter = value/AES_BLOCK_SIZE + 1L;
                _offsetInBlock = (int) (value%AES_BLOCK_SIZE);
            }
        }

        public void Decrypt(byte[] data, int offset, int len)
        {
            int blockOffset = _offsetInBlock;
            // Rounds up to whole blocks that cover the bytes from the in-block offset on; offset 5
            // and len 20 give (5+20+15)/16 = 2 blocks, so 32 keystream bytes.
            int blockCount = (blockOffset + len + AES_BLOCK_SIZE - 1)/AES_BLOCK_SIZE;
            int dataLength = blockCount*AES_BLOCK_SIZE;

            byte[] inputCounter = new byte[dataLength];
            byte[] outCryptData = new byte[dataLength];

            long counter = _counter;

            for (int index = 0; index < dataLength; index += AES_BLOCK_SIZE)
            {
                // Only the low 32 bits of the counter are written, little-endian, into the first
                // four bytes of each block; the other twelve bytes stay zero.
                inputCounter[index] = (byte) counter;
                inputCounter[index + 1] = (byte) (counter >> 8);
                inputCounter[index + 2] = (byte) (counter >> 16);
                inputCounter[index + 3] = (byte) (counter >> 24);

                counter++;
            }

            _encryptor.TransformBlock(inputCounter, 0, dataLength, outCryptData, 0);

            for (int index = 0; index < len; index++)
            {
                data[offset + index] ^= outCryptData[blockOffset + index];
            }

            this.Position += len;
        }

    }
}
