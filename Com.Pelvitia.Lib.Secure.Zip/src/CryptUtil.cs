/*
 * Decrypts a whole in-memory entry and checks it in one call. The auth code is compared first. A
 * copy of the data is then decrypted, and an HMAC-SHA1 over the untouched ciphertext must match
 * before any plaintext is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using Com.Pelvitia.Lib.Secure.Zip.Ciphers;
using Com.Pelvitia.Lib.Secure.Zip.Keys;

namespace Com.Pelvitia.Lib.Secure.Zip
{
    internal sealed class CryptUtil
    {
        public static byte[] CreateHmacSha1(Salt salt, byte[] data)
        {
            // The salt's bytes serve as the HMAC key here; DecryptAesZip passes in the derived MAC
            // key wrapped in a Salt.
            var sha1 = new HMACSHA1(salt.salt);
            return sha1.ComputeHash(data);
        }

        public static byte[] DecryptAesZip(AppKey appKey, Salt salt, byte[] auth, byte[] mac, byte[] encryptData)
        {
            // アプリケーションキー、ソルトから、認証データ(2バイト)、HMAC用キー(32バイト)、AesCtr用カウンタキー(32バイト)を生成する
            AesKeys aesKeys = new KeyGenerator(appKey, salt).GenerateKeys();
            if (!auth.SequenceEqual(aesKeys.AuthCode))
            {
                throw new InvalidAuthCodeException("認証コードが不正です。");
            }

            IDecryptor decryptor = DecryptorFactory.CreateDecryptor(aesKeys.AesKey);
            
            // ここから圧縮データの複合作業
            var decryptCompData = new byte[encryptData.Length];
            encryptData.CopyTo(decryptCompData, 0);
            decryptor.Decrypt(decryptCompData, 0, decryptCompData.Length);

            byte[] macCode = CreateHmacSha1(new Salt(aesKeys.MacKey), encryptData);
            // Only the first 10 of the 20 HMAC-SHA1 bytes are compared with the stored MAC.
            byte[] trueMacCode = new byte[10];
            Array.Copy(macCode, 0, trueMacCode, 0, trueMacCode.Length);

            if (!mac.SequenceEqual(trueMacCode))
            {
                throw new InvalidMacException("MACが不正です。");
            }

            return decryptCompData;
        }
    }
}
