/*
 * Derives the keys for an entry from an application key and a salt, then hands the AES key to a
 * decryptor chosen by DecryptorFactory. It exposes the auth-code check, in-place decryption and
 * the decryptor's position. Callers check the auth code before decrypting, as EpkgStream does in
 * its constructor.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

using Com.Pelvitia.Lib.Secure.Zip.Keys;

namespace Com.Pelvitia.Lib.Secure.Zip.Ciphers
{
    internal class ZipAesDecryptor
    {
        private AesKeys _keys;
        private IDecryptor _baseDecryptor;

        public long Position
        {
            get
            {
                return _baseDecryptor.Position;
            }
            set
            {
                _baseDecryptor.Position = value;
            }
        }

        public ZipAesDecryptor(AppKey appKey, Salt salt)
        {
            _keys = new KeyGenerator(appKey, salt).GenerateKeys();
            _baseDecryptor = DecryptorFactory.CreateDecryptor(_keys.AesKey);
        }

        public void ValidateAuthCode(byte[] auth)
        {
            // Compares the arrays byte by byte, so a difference in length also fails.
            if (!auth.SequenceEqual(_keys.AuthCode))
            {
                throw new InvalidAuthCodeException("認証コードが不正です。");
            }
        }

        public void Decrypt(byte[] data, int offset, int len)
        {
            _baseDecryptor.Decrypt(data, offset, len);
        }
    }
}
