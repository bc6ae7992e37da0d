/*
 * Derives the three secrets for an entry from the application key and the salt, using
 * PBKDF2-HMAC-SHA1 with 1000 iterations. It then cuts the 66 output bytes into an AES key, a MAC
 * key and an auth code. The same key and salt always give the same three values, which lets the
 * auth code be checked before any decryption.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.Pelvitia.Lib.Secure.Zip.Keys
{
    internal class KeyGenerator
    {
        private const int PBKDF2_ITERATION_COUNT = 1000;
        private const int PBKDF2_KEY_SIZE = 32 + 32 + 2;

        private const int AES_KEY_SIZE = 32;
        private const int MAC_KEY_SIZE = 32;
        private const int AUTH_CODE_SIZE = 2;

        private AppKey _appKey;
        private Salt _salt;

        public KeyGenerator(AppKey appKey, Salt salt)
        {
            _appKey = appKey;
            _salt = salt;
        }

        public AesKeys GenerateKeys()
        {
            var aesKey = new byte[AES_KEY_SIZE];
            var macKey = new byte[MAC_KEY_SIZE];
            var authCode = new byte[AUTH_CODE_SIZE];

            byte[] rawKey = 
                GenerateUsingPkcs5Pbkdf2HmacSha1(PBKDF2_KEY_SIZE, PBKDF2_ITERATION_COUNT);
                
            // Bytes 0–31 become the AES key, bytes 32–63 the MAC key and bytes 64–65 the auth
            // code.
            Array.Copy(rawKey, 0, aesKey, 0, AES_KEY_SIZE); 
            Array.Copy(rawKey, 32, macKey, 0, MAC_KEY_SIZE); 
            Array.Copy(rawKey, 32 + 32, authCode, 0, AUTH_CODE_SIZE); 
            return new AesKeys(aesKey, macKey, authCode);
        }

        private byte[] GenerateUsingPkcs5Pbkdf2HmacSha1(uint targetSize, uint iterationCount)
        {
            var pkDeriveBytes = 
                new Rfc2898DeriveBytes(_appKey.Key, _salt.salt, (int) iterationCount);

            return pkDeriveBytes.GetBytes((int) targetSize);
        }
    }
}
