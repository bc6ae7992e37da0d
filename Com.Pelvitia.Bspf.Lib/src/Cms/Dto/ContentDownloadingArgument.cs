/*
 * Bundles what a content download request needs: the requesting user, the code and content ID to
 * ask for, the content type and the cached ETag. CreateFromContent copies these from a stored
 * Content entity. The boolean helpers are derived from the type or from fixed IDs.
 */
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    /// <summary>
    /// コンテンツダウンロード依頼引数。
    /// </summary>
    public class ContentDownloadingArgument {

        /// <summary>要求を行うユーザー情報。</summary>
        public LoginUserDto LoginInfo { get; set; }

        /// <summary>CMSからコンテンツを取得する際に指定するID値。</summary>
        public string Code { get; set; }
        /// <summary>
        /// IsFolder and IsContent depend only on this type. IsCommonResource and IsNewArrivalList
        /// are also true for the fixed IDs "common_materials" and "new_arrivals", whatever the
        /// type. ActualTarget uses ContentId and falls back to Code when ContentId is null or
        /// empty.
        /// </summary>
        public ContentType ContentType { get; set; }

        /// <summary>CMSからコンテンツを取得する際に指定するID値。</summary>
        public string ContentId { get; set; }

        /// <summary>対象資材のETag。</summary>
        public string ETag { get; set; }

        /// <summary></summary>
        public bool IsCommonResource { get { return ContentType == ContentType.ServerCommonMaterials || ContentId == "common_materials"; } }
        /// <summary></summary>
        public bool IsNewArrivalList { get { return ContentType == ContentType.NewArrivalList || ContentId == "new_arrivals"; } }
        /// <summary></summary>
        public bool IsFolder { get { return ContentType.IsFolder(ContentType); } }
        /// <summary></summary>
        public bool IsContent { get { return ContentType.IsContent(ContentType); } }

        /// <summary></summary>
        public string ActualTarget { get { return string.IsNullOrEmpty(ContentId) ? Code : ContentId; } }

        /// <summary>
        /// サーバから資材情報を受信する際の引数情報を生成する。
        /// </summary>
        /// <param name="src">引数のもとになる資材情報</param>
        /// <param name="l">要求ユーザーセッション（<c>null</c>可）</param>
        /// <returns></returns>
        public static ContentDownloadingArgument CreateFromContent(Content src, LoginUserDto l = null) {
            // A null source throws instead of returning null, so callers always get a usable
            // argument.
            if (src == null) {
                throw new System.ArgumentException("Content is required.");
            }

            // The type comes from the entity's ContentTypeAsContentType; LoginInfo stays null when
            // no session is given.
            var a = new ContentDownloadingArgument {
                    Code = src.Code,
                    ContentType = src.ContentTypeAsContentType,
                    ContentId = src.ContentId,
                    ETag = src.ETag,
                    LoginInfo =  l,
                };
            return a;
        }
    }
}
