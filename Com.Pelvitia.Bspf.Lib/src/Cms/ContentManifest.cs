/*
 * Models one CMS content entry built from a JSON object by GenerateFrom. GenerateFrom reads scalar
 * fields with defaults, maps "type" to a ContentType and reads the optional "attributes" and
 * "tags" objects. It also recurses into "resources" to build a tree of child manifests. The date
 * and view-type properties are recomputed from their strings on every read. TagsAll merges the
 * common and individual tags, and GetTagsAllAsPersistence turns them into Tag entities.
 * CalculatePublicationEndAtActualAsDate combines the publication end with the retention period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using Newtonsoft.Json.Linq;

namespace Com.Pelvitia.Bspf.Lib.Cms {
    /// <summary>
    /// CMSから取得するコンテンツ情報のデータモデル。
    /// 
    ///　<c>JsonUtil</c>でデシリアライズ可能な<c>ContentApiContentDto</c>から読み替えて生成する。
    /// </summary>
    public class ContentManifest {
        /// <summary>コンテンツ固有ID。 CMSサーバと1on1で重複しない。</summary>
        public long Id { get; set; }

        /// <summary>フォルダの場合はフォルダのUUID。その他はコンテンツのUUID。</summary>
        public string Uuid { get { return IsFolder ? ContentUtil.GetUuidOfFolder("" + Id) : ContentUtil.GetUuidOfContent("" + Id); } }
        /// <summary>親コンテンツ固有ID。 コンテンツがルート要素の場合は負値。</summary>
        public long ParentId { get; set; }
        /// <summary>
        /// Filled from the JSON "name" key; stays null when absent.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Raw "type" string from the JSON; GenerateFrom derives ContentType from it.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Filled from the JSON "path" key, not from a key named "location".
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Unlike its neighbours, this is a public field. It holds the raw "publication_end_at"
        /// string, which PublicationEndAtAsDate parses on each read.
        /// </summary>
        public string PublicationEndAt;
        /// <summary>公開期間開始時刻。</summary>
        public string PublicationStartAt { get; set; }
        /// <summary>公開期間開始時刻のDate型。</summary>
        public DateTime? PublicationStartAtAsDate { get { return string.IsNullOrEmpty(PublicationStartAt) ? default(DateTime?) : DateTime.Parse(PublicationStartAt); } }
        /// <summary>公開期間終了時刻のDate型。</summary>
        public DateTime? PublicationEndAtAsDate { get { return string.IsNullOrEmpty(PublicationEndAt) ? default(DateTime?) : DateTime.Parse(PublicationEndAt); } }

        /// <summary>リンクの場合：リンク先URL情報。タイトルによる置換は行っていないので、「MobileViewer-URL-Header~」を呼出元で置換しなければならない。</summary>
        public string Url { get; set; }
        /// <summary>
        /// Filled from the JSON "description" key.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// GenerateFrom never leaves this null: it is an empty list when "resources" is missing,
        /// and entries for which GenerateFrom returns null are dropped.
        /// </summary>
        public IList<ContentManifest> Resources { get; set; }

        #region Attributes
        /// <summary>配信コンテンツのファイルパス。 <c>type</c>が <c>folder</c>, <c>relative_folder</c>, <c>area_select</c>, <c>local_select</c>, <c>article</c>, <c>link_url</c>, <c>management_server</c>, <c>bsp_error</c>, <c>common_area_select</c>, <c>category_ranking</c>, <c>webclip</c>, <c>template_folder</c>, <c>raw_html</c>, <c>location_store</c>, <c>product_library</c>, <c>contents_library</c>, <c>local_rss</c>, <c>relative_floor_map</c>, <c>top_page</c>, <c>absolute_floor_map</c>, <c>bsp_top_page</c>, <c>page_design_web_clip</c> の場合にはnull. (前面運用と同じ)</summary>
        public string ContentPath { get; set; }

        /// <summary>配信アプリケーションのファイルパス. <c>type</c>が 「application」の場合のみ指定される。 (原作: publisher_path)</summary>
        public string ApplicationUrl { get; set; }

        /// <summary>エラー時の遷移先URL. <c>type</c>が 「bsp_error」の場合のみ指定される。 (原作: error_page_url)</summary>
        public string FailureUrl { get; set; }

        /// <summary>リンクやアプリケーションまたは外部リソースなど、指定する資材の種類。 <c>type</c>='link_url', 'application', 'resource'の場合にのみ有効。</summary>
        public string MimeType { get; set; }

        /// <summary>画面表示方法の指定。 資料の場合はnull. 
        /// （0: 内部表示, 1: 外部表示）</summary>
        public string TargetType { get; set; }
        /// <summary>{@link #TargetType}のViewType型。</summary>
        public Persistence.CDef.ViewType TargetTypeAsViewType {
            get {
                // Only the exact strings "0" and "1" map to a definite view type; null, empty or
                // any other code gives NotSpecified.
                switch (TargetType) {
                    case "0":
                        return Persistence.CDef.ViewType.InternalOnly;
                    case "1":
                        return Persistence.CDef.ViewType.ExternalOnly;
                    default:
                        return Persistence.CDef.ViewType.NotSpecified;
                }
            }
        }
        #endregion

        #region タグ情報＆ユーザー
        /// <summary>配信先トップページのタグ一覧（共通以外）。</summary>
        public virtual IList<ContentManifestTag> TagsIndividual { get; set; }

        /// <summary>共通タグ。</summary>
        public virtual IList<ContentManifestTag> TagsCommon { get; set; }

        /// <summary>すべてのタグ情報。</summary>
        public virtual IList<ContentManifestTag> TagsAll {
            // Returns a new list on each call, so changing the result does not touch TagsCommon or
            // TagsIndividual.
            get {
                IList<ContentManifestTag> list1 = this.TagsCommon;
                IList<ContentManifestTag> list2 = this.TagsIndividual;

                // Either source list may be null (GenerateFrom leaves both null when "tags" is
                // absent), so null counts as zero. The sum presizes the result.
                int count = (list1 == null ? 0 : list1.Count) + (list2 == null ? 0 : list2.Count);
                var ret = new List<ContentManifestTag>(count);
                // Common tags come first and individual tags after them, in their source order.
                if (list1 != null) {
                    ret.AddRange(list1);
                }
                if (list2 != null) {
                    ret.AddRange(list2);
                }
                return ret;
            }
        }

        /// <summary>
        /// DBに永続する形式に変換する。
        /// </summary>
        /// <param name="u">タグに付加するユーザー。<c>null</c>可</param>
        /// <returns>タグ情報のリスト</returns>
        /// <seealso cref="User"/>
        public IList<Tag> GetTagsAllAsPersistence(User u) {
            // Produces one Tag per entry of TagsAll, in the same order, so common tags come first.
            var tagInfos = this.TagsAll;

            var ret = new List<Tag>(tagInfos.Count);
            foreach (var tagInfo in tagInfos) {
                var t = new Tag();
                ret.Add(t);
                t.TagName = tagInfo.Value;
                t.TagType = 1;
                // Only individual tags get a user, and only when u is not null. Common tags always
                // stay without a user.
                if (tagInfo.IsCommon == false && u != null) {
                    t.User = u;
                    t.UserId = u.Id;
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// GenerateFrom sets this to Folder when "type" is empty or missing, otherwise to
        /// ContentType.CodeOf of the type string.
        /// </summary>
        public Persistence.CDef.ContentType ContentType { get; set; }
        /// <summary>
        /// A top page always counts. A folder counts only at root level (negative ParentId).
        /// Because GenerateFrom defaults parent_id to -1, a folder with no parent_id counts as the
        /// homepage.
        /// </summary>
        public bool IsHomepage { get { return ContentType == Persistence.CDef.ContentType.TopPage || ((ParentId < 0L) && ContentType == Persistence.CDef.ContentType.Folder); } }
        /// <summary>
        /// Uuid depends on this flag to choose between the folder and content UUID forms.
        /// </summary>
        public bool IsFolder { get { return Persistence.CDef.ContentType.IsFolder(ContentType); } }

        /// <summary>
        /// Filled from "etag"; the common materials ETag below comes from "common_materials_etag".
        /// </summary>
        public string ETag { get; set; }
        public string EtagCommonMaterials { get; set; }

        /// <summary>リストページの場合:フォルダパス(グループ名部分削除ずみ).</summary>
        public string HierarchyPath { get; set; }

        /// <summary>（Management ServerのcontentsテーブルのIS_DOWNLOADABLEの否定.)- 新着配信と配信拒否指定すべての不許可.
        /// <code>
        /// entity的には以下で判定できる。
        /// 
        /// content.ArticleDeliveryRefusal != 1 && content.NewArticleDeliveryRefusal != 1
        /// </code></summary>
        public bool IsDownloadRestricted { get; set; }

        /// <summary>上端フォルダの場所(local) (old name:dir_name)</summary>
        public string Code { get; set; }
        /// <summary>指定されたコンテンツは親フォルダを2つ以上持たないリンクである場合にnull。(old name:path)</summary>
        public string Slug { get; set; }
        /// <summary>資料（type='resource'）の場合はファイルサイズ、それ以外は0.  (previous_bsp頃の前面運用と同様)（CMSではフォルダの場合はnullか0）</summary>
        public long Size { get; set; }
        /// <summary>コンテンツの暗号化状態(true:暗号化されている/false:暗号化されていない) (old name:is_encryption_download)</summary>
        public bool IsEncrypted { get; set; }

        #region コンテンツ辺
        /// <summary>コンテンツの更新日. </summary>
        public string UpdatedAt { get; set; }
        /// <summary>コンテンツの更新日を変換したDate型の値。</summary>
        public DateTime? UpdatedAtAsDate { get { return string.IsNullOrEmpty(UpdatedAt) ? default(DateTime?) : DateTime.Parse(UpdatedAt); } }

        /// <summary>残コンテンツの保管可能時間。資材情報取得後からみた保管可能な残り時間. 無指定（null）の場合はデフォルト値とすること。</summary>
        public TimeSpan? AvailableTimeSpan { get; set; }
        /// <summary>
        /// 現在時刻を基準にしたコンテンツの公開終了（保管終了ではない）時刻を算出する。
        /// </summary>
        /// <param name="now">基準日時。 null 可。=> <c>DateTime.Now</c>.</param>
        /// <returns>
        /// min（publication_end_at, now + available_time）の値。
        /// ただし publication_end_at == null の場合、now + available_time（未指定時は最大値相当）の値。
        /// </returns>
        public DateTime CalculatePublicationEndAtActualAsDate(DateTime? now = null) {

            // 基準日時値の参照。
            now = now == null ? DateTime.Now : now;
            // 公開終了日時
            DateTime? updatedAt = PublicationEndAtAsDate;

            // 利用可能期間が未指定の場合、DATE_ENDを指定する。
            DateTime available_until = AvailableTimeSpan != null ? now.Value + AvailableTimeSpan.Value : AbsBspfEntity.DATE_END;
            // With no publication end, the retention-based time is returned; that is DATE_END when
            // AvailableTimeSpan is null.
            if (updatedAt == null) {
                return available_until;
            }
            // Example: now is 10:00 and retention is 3600 s, so available_until is 11:00. A
            // publication end of 10:30 returns 10:30; a publication end of 12:00 returns 11:00.
            if (available_until < updatedAt.Value) {
                // now_etag + available_timeのほうが過去
                return available_until;
            } else {
                // publication_end_atのほうが過去
                return updatedAt.Value;
            }
        }

        #endregion

        #region 初期化ロジック
        /// <summary>
        /// Malformed JSON makes JObject.Parse throw rather than return null.
        /// </summary>
        public static ContentManifest GenerateFrom(string json) {
            return GenerateFrom(JObject.Parse(json));
        }
        public static ContentManifest GenerateFrom(JObject json) {
            // A null object gives null; the recursion over "resources" relies on this to skip
            // unusable children.
            if (json == null) {
                return null;
            }

            var ret = new ContentManifest();

            // A missing id becomes 0 and a missing parent_id becomes -1, which IsHomepage treats
            // as root level.
            ret.Id = JsonUtil.OptLong(json, "id", 0);
            ret.ParentId = JsonUtil.OptLong(json, "parent_id", -1);
            ret.Name = JsonUtil.OptString(json, "name", null);
            ret.Type = JsonUtil.OptString(json, "type", null);

            ret.PublicationStartAt = JsonUtil.OptString(json, "publication_start_at", null);
            ret.PublicationEndAt = JsonUtil.OptString(json, "publication_end_at", null);

            ret.Location = JsonUtil.OptString(json, "path", null);
            ret.ETag = JsonUtil.OptString(json, "etag", null);
            ret.EtagCommonMaterials = JsonUtil.OptString(json, "common_materials_etag", null);

            ret.HierarchyPath = JsonUtil.OptString(json, "folder_path", null);
            // The flag is inverted. A missing "is_downloadable" defaults to true, so the content
            // is not restricted.
            ret.IsDownloadRestricted = JsonUtil.OptBool(json, "is_downloadable", true) == false;
            ret.Code = JsonUtil.OptString(json, "code", null);
            ret.Size = JsonUtil.OptLong(json, "size", 0);
            ret.Description = JsonUtil.OptString(json, "description", null);
            ret.IsEncrypted = JsonUtil.OptBool(json, "is_encrypted", false);

            // "retention_period" is in seconds; a missing key yields int.MaxValue seconds.
            var availableTimeSpan = JsonUtil.OptInt(json, "retention_period", int.MaxValue);
            // Only positive values become a TimeSpan, e.g. 86400 gives one day. Zero or negative
            // values become null, and the end-time calculation then falls back to DATE_END.
            ret.AvailableTimeSpan = availableTimeSpan > 0 ? new TimeSpan(0, 0, availableTimeSpan) : default(TimeSpan?);
            ret.UpdatedAt = JsonUtil.OptString(json, "modified_at", null);

            ret.Slug = JsonUtil.OptString(json, "slug", null);

            // コンテンツ属性：typeで分岐する
            if (string.IsNullOrEmpty(ret.Type)) {
                // An empty or missing type is treated as a folder rather than an error.
                ret.ContentType = Persistence.CDef.ContentType.Folder;
            } else {
                ret.ContentType = Persistence.CDef.ContentType.CodeOf(ret.Type);
            }
            JObject attr = JsonUtil.OptObject(json, "attributes", null);
            // Without "attributes", ContentPath, Url, MimeType, TargetType, FailureUrl and
            // ApplicationUrl all stay null.
            if (attr != null) {
                ApplyAttributesTo(ret, attr);
            }

            // タグ：セッションのタグと同じ形（"individual"、"common"の配列）
            JObject tags = JsonUtil.OptObject(json, "tags", null);
            // When "tags" is absent both tag lists stay null; when present, each list is non-null
            // even if its array is missing.
            if (tags != null) {
                ret.TagsIndividual = ReadTags(tags, "individual", false);
                ret.TagsCommon = ReadTags(tags, "common", true);
            }

            // 子リソース
            var resources = JsonUtil.OptArray(json, "resources", null);
            // An empty list rather than null, so callers can iterate children without a null
            // check.
            if (resources == null) {
                ret.Resources = new List<ContentManifest>(0);
            } else {
                var lst = new List<ContentManifest>(resources.Count);
                foreach (JToken jsonChild in resources) {
                    // Recursion has no depth limit; each nested "resources" array adds one level
                    // of calls.
                    var child = GenerateFrom(JsonUtil.OptObject(jsonChild));
                    if (child != null) {
                        lst.Add(child);
                    }
                }
                ret.Resources = lst;
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty list when the named array is missing. Null or empty strings are
        /// skipped, and every tag read is marked with the given isCommon value.
        /// </summary>
        private static IList<ContentManifestTag> ReadTags(JObject tags, string name, bool isCommon) {
            var ret = new List<ContentManifestTag>();
            var arr = JsonUtil.OptArray(tags, name, null);
            if (arr != null) {
                foreach (JToken v in arr) {
                    var s = JsonUtil.OptString(v);
                    if (!string.IsNullOrEmpty(s)) {
                        ret.Add(new ContentManifestTag { Value = s, IsCommon = isCommon });
                    }
                }
            }
            return ret;
        }

        private static void ApplyAttributesTo(ContentManifest ret, JObject attr) {
            // Failure and application URLs are read only from the nested "windows" object and stay
            // null without it.
            JObject windowsTarget = JsonUtil.OptObject(attr, "windows", null);
            if (windowsTarget != null) {
                ret.FailureUrl = JsonUtil.OptString(windowsTarget, "failure_url", null);
                ret.ApplicationUrl = JsonUtil.OptString(windowsTarget, "application_url", null);
            }

            ret.ContentPath = JsonUtil.OptString(attr, "content_path", null);
            // "content_mime_type" wins; "mime_type" is used only when the first key is missing.
            ret.MimeType = JsonUtil.OptString(attr, "content_mime_type", JsonUtil.OptString(attr, "mime_type", null));

            ret.Url = JsonUtil.OptString(attr, "url", null);

            ret.TargetType = JsonUtil.OptString(attr, "target_type", null);
        }
        #endregion
    }   //end class com.pelvitia.bspf.lib.cms.ContentManifest
}
