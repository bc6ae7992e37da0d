namespace Com.Pelvitia.Lib.Secure.Zip
{
    /// <summary>
    /// 指定された圧縮データがサポート外であった場合の例外
    /// </summary>
    /// <since>2.0.0</since>
    internal sealed class CompDataNotSupportException : EpkgFileException
    {
        /// <summary>
        /// コンストラクタです。 
        /// </summary>
        /// <since>2.0.0</since>
        public CompDataNotSupportException()
            : base()
        {
        }

        /// <summary>
        /// コンストラクタです。 
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <since>2.0.0</since>
        public CompDataNotSupportException(string message)
            : base(message)
        {
        }
    }
}
