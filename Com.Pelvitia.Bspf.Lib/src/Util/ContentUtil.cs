/*
 * Maps CMS ids to local UUIDs and back, builds and fills Content entities from CMS manifests,
 * decides whether a content must be checked against the server, and classifies URLs by file
 * extension for the built-in viewer and player. CreateFromJson parses JSON into a ContentManifest
 * and passes it to ApplyManifestTo, which calls Populate to set the owner only when a login and a
 * server are given. The three extension checks share HasExtension and the extension lists below.
 */
using System;
using System.IO;
using System.Linq;

using Newtonsoft.Json.Linq;

using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// コンテンツ関連のユーティリティ。UUIDはCMS内IDにフォルダ "f-"、コンテンツ "c-" を付けたもの。
    /// </summary>
    public static class ContentUtil
    {
        /// <summary>
        /// IsUuidFolder, IsUuidContent and every Get*Uuid method rely on these two prefixes staying
        /// distinct from each other.
        /// </summary>
        private const string PREFIX_FOLDER = "f-";
        private const string PREFIX_CONTENT = "c-";

        /// <summary>
        /// HasExtension compares these lists against a lowercased extension, so each entry must be
        /// lowercase and start with a dot.
        /// </summary>
        private static readonly string[] DocumentExtensions = { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx" };
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".wma", ".m4a", ".aac" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".wmv", ".avi", ".mov", ".mpg", ".mpeg" };

        public static string GetUuidOfFolder(string idInCms)
        {
            // Example: id "12" gives "f-12"; a null id gives just "f-", because string
            // concatenation treats null as empty.
            return PREFIX_FOLDER + idInCms;
        }

        public static string GetUuidOfContent(string idInCms)
        {
            return PREFIX_CONTENT + idInCms;
        }

        /// <summary>
        /// 種別がフォルダならフォルダの、それ以外（未指定を含む）はコンテンツのUUID。
        /// </summary>
        public static string GetUuid(string idInCms, ContentType type = null)
        {
            return ContentType.IsFolder(type) ? GetUuidOfFolder(idInCms) : GetUuidOfContent(idInCms);
        }

        public static bool IsUuidFolder(string uuid)
        {
            // Null gives false instead of throwing; only the prefix is tested, so "f-" alone also
            // counts as a folder UUID.
            return uuid != null && uuid.StartsWith(PREFIX_FOLDER);
        }

        public static bool IsUuidContent(string uuid)
        {
            return uuid != null && uuid.StartsWith(PREFIX_CONTENT);
        }

        public static string GetIdInCms(string uuid)
        {
            return EntityUtil.GetIdInCms(uuid);
        }

        /// <summary>
        /// 数値のCMS内ID。数値でなければnull。
        /// </summary>
        public static long? GetIdInCmsAsLong(string uuid)
        {
            // A null, empty or non-numeric id, or one outside the long range, makes TryParse fail
            // and gives null; "101" gives 101.
            return long.TryParse(GetIdInCms(uuid), out long id) ? id : (long?)null;
        }

        /// <summary>
        /// マニフェスト形式のJSONからコンテンツを作る。prepareForInsertingがtrueなら登録前の既定値も設定する。
        /// </summary>
        public static Content CreateFromJson(JObject json, bool prepareForInserting = true)
        {
            // The UUID comes from the manifest itself, and no login or server is passed, so
            // ApplyManifestTo leaves user and server unset here.
            var manifest = ContentManifest.GenerateFrom(json);
            var c = new Content();
            ApplyManifestTo(c, manifest, manifest.Uuid, null, null);
            if (prepareForInserting)
            {
                c.PrepareForInserting();
            }
            return c;
        }

        /// <summary>
        /// マニフェストの内容をコンテンツに反映する（ダウンロード済み、公開終了は保持期間を考慮）。
        /// </summary>
        public static void ApplyManifestTo(Content c, ContentManifest meta, string uuid, LoginUserDto login, Server server)
        {
            // Read once, so the publication end, the last-check time and the download time are all
            // based on the same instant.
            var now = DateTime.Now;
            c.ContentUuid = uuid;
            // A negative ParentId means no parent: ParentId 5 gives "f-5" and -1 gives null. The
            // parent is always given a folder UUID.
            c.ContentUuidParent = meta.ParentId >= 0 ? GetUuidOfFolder(meta.ParentId.ToString()) : null;
            c.ContentName = meta.Name;
            c.ContentTypeAsContentType = meta.ContentType;
            // The status is always set to downloaded here, whatever the content's previous status
            // was.
            c.ContentStatus = ContentStatus.Downloaded.Code;
            c.IndexPath = meta.Location;
            c.ContentPath = meta.ContentPath;
            c.MimeType = meta.MimeType;
            c.PublicationBeginAt = meta.PublicationStartAtAsDate;
            c.PublicationEndAt = meta.CalculatePublicationEndAtActualAsDate(now);
            c.LastUpdatedOnCmsAt = meta.UpdatedAtAsDate;
            // Both update-time fields receive the same manifest value.
            c.UpdatedAtOnCmsOnDownloaded = meta.UpdatedAtAsDate;
            c.LastCheckTimeOnCmsAt = now;
            c.DownloadedAt = now;
            // A null target type stays null instead of being read for its Code.
            c.ViewType = meta.TargetTypeAsViewType == null ? null : meta.TargetTypeAsViewType.Code;
            c.Url = meta.Url;
            c.ApplicationUrl = meta.ApplicationUrl;
            c.FailureUrl = meta.FailureUrl;
            c.Description = meta.Description;
            c.ETag = meta.ETag;
            c.Slug = meta.Slug;
            c.Code = meta.Code;
            c.HierarchyPath = meta.HierarchyPath;
            c.SizeForStorage = meta.Size;
            // Stored as an integer flag: 1 when encrypted, 0 otherwise.
            c.EncryptedFlag = meta.IsEncrypted ? 1 : 0;
            c.IsDownloadRestricted = meta.IsDownloadRestricted;
            // Ownership is set only when both are given; if either is null, the entity keeps the
            // user and server it already had.
            if (login != null && server != null)
            {
                Populate(c, login, server);
            }
        }

        /// <summary>
        /// コンテンツの所有者（ログインユーザーとサーバー）を設定する。
        /// </summary>
        public static void Populate(Content c, LoginUserDto login, Server server)
        {
            // Both arguments are dereferenced directly, so neither may be null. Each navigation
            // object is set together with its id, so the pair stays consistent.
            c.User = login.User;
            c.UserId = login.UserId;
            c.Server = server;
            c.ServerId = server.Id;
        }

        /// <summary>
        /// サーバーへの問い合わせが必要か。オフラインなら不要、未取得や更新ありなら必要。
        /// checkIntervalがtrueなら、前回確認から設定の秒数（IntervalSkipSecondsContentCheckFromServer）以内は不要とする。
        /// </summary>
        public static bool IsServerConnectionRequired(IBspfContext context, Content c, bool checkInterval = false)
        {
            // Offline is checked first, so it wins even when the content is null or updatable.
            if (context.IsOffline)
            {
                return false;
            }
            // A missing content, a content flagged updatable, or a call without the interval check
            // always needs the server.
            if (c == null || c.IsUpdatable || !checkInterval)
            {
                return true;
            }
            // Example: with a setting of 300 seconds, a last check 200 seconds ago gives false and
            // one 400 seconds ago gives true; exactly 300 seconds gives false.
            return (DateTime.Now - c.LastCheckTimeOnCmsAt).TotalSeconds > context.Settings.IntervalSkipSecondsContentCheckFromServer;
        }

        /// <summary>
        /// 新着（まだダウンロードされていない）か。
        /// </summary>
        public static bool IsNewInPage(Content c, LoginUserDto login)
        {
            return c.ContentStatusAsContentStatus == ContentStatus.NotDownloaded;
        }

        /// <summary>
        /// 割り当てと同じコンテンツ・ユーザー・サーバーを指すコンテンツ（検索条件用）。
        /// </summary>
        public static Content CreateConditionEntityFrom(ContentAssign a)
        {
            // Only these five fields are set; every other field keeps its default value.
            return new Content
            {
                ContentUuid = a.ContentUuid,
                ContentName = a.ContentName,
                ContentType = a.ContentType,
                UserId = a.UserId,
                ServerId = a.ServerId,
            };
        }

        public static bool IsInternalDocViewerSupported(Uri uri)
        {
            // A null URI gives a null string, and HasExtension answers that with false.
            return HasExtension(uri?.OriginalString, DocumentExtensions);
        }

        public static bool IsInternalMediaPlayerSupported(Uri uri)
        {
            // Video is checked against its list directly and audio through IsAudio; a match in
            // either list is enough.
            return HasExtension(uri?.OriginalString, VideoExtensions) || IsAudio(uri?.OriginalString);
        }

        public static bool IsAudio(string url)
        {
            return HasExtension(url, AudioExtensions);
        }

        /// <summary>
        /// URLのパス部分（クエリとフラグメントを除く）の拡張子が一覧にあるか（大文字小文字を区別しない）。
        /// </summary>
        private static bool HasExtension(string url, string[] extensions)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            // Cutting at the first ? or # keeps a query such as ?file=a.pdf from deciding the
            // type. For example, "/v/clip.MP4?t=3" gives ".mp4", which matches.
            var path = url.Split('?', '#')[0];
            // A path without an extension gives an empty string, which matches no list entry.
            return extensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }
    }
}
