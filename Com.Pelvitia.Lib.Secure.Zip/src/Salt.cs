namespace Com.Pelvitia.Lib.Secure.Zip
{
    /// <summary>
    /// ソルトのデータです。
    /// </summary>
    public class Salt
    {
        private byte[] _salt;

        /// <summary>
        /// ソルトのバイト列
        /// </summary>
        public byte[] salt { get { return _salt; } }

        /// <summary>
        /// Saltクラスのコンストラクタです。
        /// </summary>
        /// <param name="salt">ソルトのバイト列</param>
        /// <since>2.0.0</since>
        public Salt(byte[] salt)
        {
            // The array is kept by reference. CryptUtil also wraps the MAC key in a Salt to use it
            // as an HMAC key.
            _salt = salt;
        }

        /// <summary>
        /// バイト配列へ変換します。
        /// </summary>
        /// <returns>変換したバイト配列</returns>
        /// <since>2.0.0</since>
        public byte[] AsBuffer()
        {
            return _salt;
        }
    }
}
