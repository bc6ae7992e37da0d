/*
 * Classifies URLs for navigation. Strings without an http: or https: prefix count as local pages,
 * and hosts starting with "127." or "localhost" count as the local server. Further checks narrow
 * the local server to its login page or to paths under /local/. The class also extracts the first
 * path segment of a URL and finds each context whose WebView currently shows a given content,
 * matched by UUID.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// パス関連の静的メソッド集
    /// </summary>
    public static class PathUtil
    {
        /// <summary>
        /// アドレスがローカルのページか否か
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsLocalPage(string url)
        {
            if(string.IsNullOrEmpty(url))
            {
                return false;
            }

            // For example, "index.html" or a file: URI counts as local, while any string starting
            // with https: does not.
            return !url.StartsWith("http:") && !url.StartsWith("https:");
        }

        public static bool IsLocalServerPage(string url)
        {
            if(string.IsNullOrEmpty(url))
            {
                return false;
            }

            // new Uri throws on relative or malformed strings, so this method needs an absolute
            // URL.
            Uri uri = new Uri(url);
            string host = uri.Host;
            return host.StartsWith("127.") || host.StartsWith("localhost");
        }

        public static bool IsLocalLoginPage(Uri url)
        {
            if(url == null)
            {
                return false;
            }
            return IsLocalLoginPage(url.ToString());
        }

        public static bool IsLocalLoginPage(string url)
        {
            return IsLocalServerPage(url) && url.Contains("/login.html");
        }

        public static bool IsLocalNativePage(Uri url)
        {
            if(url == null)
            {
                return false;
            }
            // The host check runs on the full URL string, while the /local/ test looks only at the
            // decoded LocalPath.
            return IsLocalServerPage(url.ToString()) && url.LocalPath.StartsWith("/local/");
        }

        /// <summary>
        /// 現在開いているタブで、引数で指定されたコンテンツを開いているタブを取得する
        /// </summary>
        /// <param name="context"></param>
        /// <param name="content"></param>
        /// <returns>引数のコンテンテを開いているタブ i.e. IBspfContextのリスト。
        /// 見つからない場合は要素0のListを返す。</returns>
        public static IList<IBspfContext> FindSameContentTabs(IBspfContext context, Content content)
        {
            if(content == null)
            {
                return new List<IBspfContext>(0);
            }

            var all = context.Service.ContextManager.List();
            // The list is presized to the number of contexts, which is the most it can hold.
            var list = new List<IBspfContext>(all.Count<IBspfContext>());

            foreach(var c in all)
            {
                var content2 = c.WebViewManager.CurrentContent;
                // Contexts match by ContentUuid, not by reference, so a different Content instance
                // with the same UUID still matches.
                if(content2 != null && content2.ContentUuid == content.ContentUuid)
                {
                    list.Add(c);
                }
            }

            return list;
        }

        /// <summary>
        /// ページのURLから、そのファイルが存在するルートディレクトリを得る.
        /// 配下にファイルやフォルダーが存在しても、そのディレクトリは取得できない
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetRootDirFromUrl(string url)
        {
            if(string.IsNullOrEmpty(url))
            {
                return null;
            }

            Uri u = new Uri(url);

            var segments = u.Segments;
            // For /a/b.html the segments are "/", "a/" and "b.html", so the result keeps its
            // trailing slash as "a/". For /a.html there are only two segments, so null is
            // returned.
            if(segments?.Length > 2)
            {
                return segments[1];
            }

            return null;
        }

        /// <summary>
        /// ページのURLから、そのファイルが存在するルートディレクトリを得る.
        /// 配下にファイルやフォルダーが存在した場合、そのディレクトリを返す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetRootDirFromUrl2(string url)
        {
            if(string.IsNullOrEmpty(url))
            {
                return null;
            }

            Uri u = new Uri(url);

            var segments = u.Segments;
            if(segments == null || segments.Length < 2)
            {
                return null;
            }

            // Two segments are enough here: /a.html yields "a.html", and "a/" becomes "a" once the
            // slash is removed.
            return segments[1].Replace("/", string.Empty);
        }

        public static bool IsBrowserTarget(Uri uri)
        {
            if(uri == null)
            {
                return false;
            }

            var scheme = uri.Scheme;
            // Both the http and https schemes pass, and other schemes such as file return false.
            return scheme.StartsWith("http") || scheme.StartsWith("https");
        }
    }
}
