namespace Com.Pelvitia.Lib.Secure.Zip
{
    /// <summary>
    /// ユーザが指定したファイルの形式がEPKGではなかった場合の例外 
    /// </summary>
    /// <since>2.0.0</since>
    internal sealed class FormatOfEpkgFileException : EpkgFileException
    {
        /// <summary>
        /// コンストラクタです。 
        /// </summary>
        /// <since>2.0.0</since>
        public FormatOfEpkgFileException()
            : base()
        {

        }

        /// <summary>
        /// コンストラクタです。 
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <since>2.0.0</since>
        public FormatOfEpkgFileException(string message) : base(message)
        {
        }
    }
}
