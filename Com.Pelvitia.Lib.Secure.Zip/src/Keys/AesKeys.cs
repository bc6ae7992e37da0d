using System.Security.Cryptography;

namespace Com.Pelvitia.Lib.Secure.Zip.Keys
{
    /// <summary>
    /// キー、認証コードが詰まったクラスです。
    /// </summary>
    public class AesKeys
    {
        /// <summary>
        /// Holds the 32-byte AES key, the 32-byte MAC key and the 2-byte auth code. The arrays are
        /// stored as passed, not copied.
        /// </summary>
        private byte[] _aesKey;
        private byte[] _macKey;
        private byte[] _authCode;

       /// <summary>
       /// AESキーの配列
       /// </summary>
        public byte[] AesKey { get { return _aesKey; } }

        /// <summary>
        /// マックキーの配列
        /// </summary>
        public byte[] MacKey { get { return _macKey; } }

        /// <summary>
        /// 認証コードの配列
        /// </summary>
        public byte[] AuthCode { get { return _authCode; } }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="aesKey">AESキーの配列</param>
        /// <param name="macKey">マックキーの配列</param>
        /// <param name="authCode">認証コードの配列</param>
        /// <since>2.0.0</since>
        public AesKeys(byte[] aesKey, byte[] macKey, byte[] authCode)
        {
            _aesKey = aesKey;
            _macKey = macKey;
            _authCode = authCode;
        }
    }
}
