/*
 * Encrypts byte arrays and strings with AES-256-CBC using a key derived only from the caller's
 * salt. CreateAes runs PBKDF2 with the salt as the password and its SHA-256 hash as the PBKDF2
 * salt, so the same salt always rebuilds the same key. Encrypt prefixes a fresh IV to the
 * ciphertext, and Decrypt reads that IV back. The string methods wrap these calls with UTF-8 and
 * Base64, and both directions must be given the same salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// 暗号化のユーティリティ。鍵は塩から導出する（AES-256-CBC、先頭に初期化ベクトル16バイト）。
    /// </summary>
    public static class EncryptUtil
    {
        /// <summary>
        /// Changing this count changes every derived key, and data encrypted with the old count
        /// could then no longer be decrypted.
        /// </summary>
        private const int ITERATIONS = 1000;

        public static byte[] Encrypt(byte[] data, byte[] salt)
        {
            using (var aes = CreateAes(salt))
            {
                // A new random IV on each call means equal inputs encrypt differently; the IV is
                // written first so Decrypt can recover it.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    // This is read only after the CryptoStream is disposed, because disposing it
                    // writes the final padded block.
                    return output.ToArray();
                }
            }
        }

        public static byte[] Decrypt(byte[] data, byte[] salt)
        {
            using (var aes = CreateAes(salt))
            {
                // Data shorter than 16 bytes makes Array.Copy throw.
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Example: a 16-byte plaintext gets a full PKCS7 padding block, giving 32
                    // cipher bytes plus the 16-byte IV, 48 in all; bytes 16 to 47 are decrypted.
                    return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                }
            }
        }

        /// <summary>
        /// 文字列を暗号化してBase64にする。nullはnull。
        /// </summary>
        public static string EncryptStringToBase64(string data, byte[] salt)
        {
            return data == null ? null : Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data), salt));
        }

        /// <summary>
        /// <see cref="EncryptStringToBase64"/> の逆。nullや空はnull。
        /// </summary>
        public static string DecroptStringFromBase64(string data, byte[] salt)
        {
            return string.IsNullOrEmpty(data) ? null : Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(data), salt));
        }

        /// <summary>
        /// 端末コード（英数字32文字）を生成する。
        /// </summary>
        public static string GenerateDeviceCode()
        {
            // The "N" format gives 32 hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }

        private static Aes CreateAes(byte[] salt)
        {
            byte[] key;
            using (var sha = SHA256.Create())
            using (var derive = new Rfc2898DeriveBytes(salt, sha.ComputeHash(salt), ITERATIONS))
            {
                // 32 bytes gives the 256-bit AES key.
                key = derive.GetBytes(32);
            }
            var aes = Aes.Create();
            aes.Key = key;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
