using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    /// <summary>
    /// コンテンツ検索条件の引数
    /// </summary>
    [DataContract]
    public class HtmlAppContentArgs
    {
        /// <summary>
        /// コンテンツ名（空白区切りでAND検索）
        /// </summary>
        [DataMember(Name = "contentName")]
        public string ContentName { get; set; }
    }
}
