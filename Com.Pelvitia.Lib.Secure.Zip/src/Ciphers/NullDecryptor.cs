/*
 * Implements IDecryptor without touching the data: Decrypt only moves Position forward by len, so
 * position tracking works as with AesCtrDecryptor while the bytes pass through unchanged.
 */
namespace Com.Pelvitia.Lib.Secure.Zip.Ciphers
{
    internal class NullDecryptor : IDecryptor
    {
        private long _position;
        private byte[] _key;

        internal NullDecryptor(byte[] key)
        {
            _position = 0L;
            _key = key;
        }
  
        public long Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public void Decrypt(byte[] data, int offset, int len)
        {
            this.Position += len;
        }

    }
}
