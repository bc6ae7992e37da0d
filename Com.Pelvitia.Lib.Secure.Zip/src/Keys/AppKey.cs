namespace Com.Pelvitia.Lib.Secure.Zip.Keys
{
    /// <summary>
    /// ライブラリが元からアプリケーションに内蔵させる鍵データです。
    /// </summary>
    public class AppKey
    {
        private byte[] _key;

        /// <summary>
        /// バイト列
        /// </summary>
        public byte[] Key { get { return _key; } }

        /// <summary>
        /// AppKeyクラスのコンストラクタです。
        /// </summary>
        /// <param name="key">バイト列</param>
        /// <since>2.0.0</since>
        public AppKey(byte[] key)
        {
            // The array is kept by reference. Key and AsBuffer return this same instance, so
            // changing it alters later derived keys.
            _key = key;
        }

        /// <summary>
        /// バイト配列へ変換します。
        /// </summary>
        /// <returns>変換したバイト配列</returns>
        /// <since>2.0.0</since>
        public byte[] AsBuffer()
        {
            return _key;
        }
    }
}
