/*
 * Turns a launch URI into the arguments of a content, folder or message shortcut, or of an
 * external URL. CreateFromUriScheme reads the host, path segments and ";userid=" suffix. A host of
 * "http" or "https" instead produces a rebuilt URL via PopulateUrl and ArrangeQuery. The resulting
 * Query later feeds FakeCode and ArrangeContentInfoTo, which copy it onto a Content.
 */
using System.Text.RegularExpressions;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;


namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// Use also as AppMgrView.
    /// </summary>
    public class ApplicationArgument {
        /// <summary>
        /// The CmsNo.
        /// </summary>
        public string ContentId { get; set; }
        /// <summary>
        /// The shortcut type.
        /// </summary>
        public ContentType ContentType { get; set; }
        public string Code { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// Stays 0 when the URI has no ";userid=" part or its value does not parse as an int.
        /// </summary>
        public int UserId { get; set; }
        public enum ArgumentTypeValue {
            Default, ContentApi
        }
        /// <summary>
        /// Enum value could be:<br/>
        /// 0: DEFAULT<br/>
        /// 1: CONTENT_API<br/>
        /// </summary>
        public ArgumentTypeValue ArgumentType { get; set; }
        /// <summary>
        /// True for every ContentType other than Folder and Message, including the property's
        /// default value.
        /// </summary>
        public bool IsContent {
            get {
                return ContentType != ContentType.Folder && ContentType != ContentType.Message;
            }
        }

        #region URI Scheme ================================

        /// <summary>
        /// If the URL begins with http or https.
        /// </summary>
        public string Url { get; set; }

        public bool IsUrl {
            get { return !string.IsNullOrEmpty(Url); }
        }

        /// <summary>
        /// Valid when any one of Code, ContentId or Url is non-empty; ContentType and UserId play
        /// no part.
        /// </summary>
        public bool IsValid {
            get {
                return !string.IsNullOrEmpty(Code) || !string.IsNullOrEmpty(ContentId) || IsUrl;
            }
        }

        /// <summary>
        /// Unanchored, so a value passes if it contains at least one ASCII letter or digit. "ab-c"
        /// matches and is returned whole.
        /// </summary>
        private static readonly Regex RegexCode = new Regex("[0-9a-zA-Z]+");

        /// <summary>
        /// Assume a value of query parameter 'code' or 'fakeCode' is a fake code.
        /// </summary>
        public string FakeCode {
            // Walks the '&'-separated pairs of Query, dropping one leading '?'. The value of the
            // first pair whose key is "code" or "fakecode", case-insensitively, is returned if it
            // passes RegexCode. For "?x=1&Code=ab12" the result is "ab12". A pair like "code=a=b"
            // splits into three parts and is skipped. Values are not URL-decoded.
            get {
                string q = this.Query;
                if(string.IsNullOrEmpty(q)) {
                    return null;
                }

                if((q[0] == '?') && (q.Length > 1)) {
                    q = q.Substring(1);
                }
                string[] pairs = q.Split('&');
                foreach(string p in pairs) {
                    string[] kv = p.Split('=');
                    if((kv.Length == 2) && (
                        kv[0].ToLower() == "code" ||
                        kv[0].ToLower() == "fakecode")) {

                        if(RegexCode.IsMatch(kv[1])) {
                            return kv[1];
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Query is copied even when null. FakeCode is written only when one is found, so an
        /// existing value on the Content is kept otherwise.
        /// </summary>
        public void ArrangeContentInfoTo(Content c) {
            c.Query = this.Query;

            string fakeCode = this.FakeCode;
            if(!string.IsNullOrEmpty(fakeCode)){
                c.FakeCode = fakeCode;
            }
        }

        #endregion =================================

        /// <summary>
        /// bst://portal/#/index/contents/contentcode/abc&userid=105<br/>
        /// bst://portal/folder/2
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static ApplicationArgument CreateFromUriScheme(string src) {
            // Never throws: blank input returns an empty argument, and any exception during
            // parsing returns whatever was filled in so far.
            ApplicationArgument ret = new ApplicationArgument();
            if(string.IsNullOrWhiteSpace(src)) {
                return ret;
            }

            try {
                var uri = new System.Uri(src);
                var host = uri.Host;

                if(IsScheme(host)) {
                    PopulateUrl(ret, uri);
                    return ret;
                }

                var segments = uri.Segments;
                if(segments.Length < 3) {
                    return ret;
                }
                // Stored without its leading '?'; a bare "?" becomes an empty string.
                ret.Query = uri.Query;
                var query = ret.Query;
                if(!string.IsNullOrEmpty(query)) {
                    if(query[0] == '?') {
                        ret.Query = (query.Length > 1) ? query.Substring(1) : string.Empty;
                    }
                }

                string p1 = segments[1];
                // The third parameter could be STORE contentId or FOLDER code.
                string p2 = segments[2];
                // Cuts a ";userid=..." suffix off the identifier, for example "12;userid=105"
                // becomes "12". The user id itself is read from the whole source string further
                // down.
                int userIdAt = p2.IndexOf(";userid=");
                if(userIdAt >= 0) {
                    p2 = p2.Substring(0, userIdAt);
                }
                // For each known kind, an identifier that parses as an int goes to ContentId (kept
                // as text, so "007" stays "007") and anything else to Code. An unrecognized first
                // segment sets neither, and ContentType keeps its default.
                switch(p1) {
                    case "content/":
                        int i1;
                        if(int.TryParse(p2, out i1)) {
                            ret.ContentId = p2;
                        } else {
                            ret.Code = p2;
                        }
                        ret.ContentType = ContentType.Binary;
                        break;
                    case "folder/":
                        int i2;
                        if(int.TryParse(p2, out i2)) {
                            ret.ContentId = p2;
                        } else {
                            ret.Code = p2;
                        }
                        ret.ContentType = ContentType.Folder;
                        break;
                    case "message/":
                        int i3;
                        if(int.TryParse(p2, out i3)) {
                            ret.ContentId = p2;
                        } else {
                            ret.Code = p2;
                        }
                        ret.ContentType = ContentType.Message;
                        break;
                }

                // Splits the raw string, so usrList[1] is everything after ";userid=", for example
                // "105". Trailing text such as "105?x=1" fails to parse and leaves 0. A ";userid="
                // at the very end leaves one element, so usrList[1] throws and the catch returns
                // the partial result.
                if(src.IndexOf(";userid=") >= 0){
                    string[] usrList = src.Split(new string[]{";userid="}, int.MaxValue, System.StringSplitOptions.RemoveEmptyEntries);
                    string usr = usrList[1];
                    int tmpUserId;
                    int.TryParse(usr, out tmpUserId);
                    ret.UserId = tmpUserId;
                }
            } catch {
                return ret;
            }

            return ret;
        }

        private static void PopulateUrl(ApplicationArgument ret, System.Uri uri) {
            var host = uri.Host;
            var pathLocal = uri.LocalPath;
            var query = uri.Query;

            var newUrl = host + ":/" + pathLocal + ArrangeQuery(query);
            ret.Url = newUrl;
        }

        /// <summary>
        /// URL-escapes only the value of a SAMLart parameter, matching "&amp;SAMLart=" before
        /// "?SAMLart=". For "?a=1&amp;SAMLart=x+y&amp;b=2" the match is at 4, the value starts at
        /// 4+1+8=13, and the result is "?a=1&amp;SAMLart=x%2By&amp;b=2". A missing or empty value
        /// leaves the query unchanged.
        /// </summary>
        private static string ArrangeQuery(string query) {
            if(string.IsNullOrEmpty(query)) {
                return query;
            }
            string trailer = "SAMLart=";

            int id = query.IndexOf("&" + trailer);
            if(id < 0) {
                id = query.IndexOf("?" + trailer);
            }

            if(id < 0) {
                return query;
            }

            id += 1 + trailer.Length;
            if(id >= query.Length) {
                return query;
            }

            int end = query.IndexOf("&", id);
            string trail = string.Empty;

            if(end < 0) {
                end = query.Length;
            } else {
                trail = query.Substring(end);
            }
            string artifact = query.Substring(id, end-id);
            string encoded = System.Uri.EscapeDataString(artifact);

            return query.Substring(0, id) + encoded + trail;
        }

        /// <summary>
        /// Exact comparison, so only these two lowercase spellings count as URL hosts.
        /// </summary>
        private static bool IsScheme(string hostOrScheme) {
            return hostOrScheme == "http" || hostOrScheme == "https";
        }

        /// <summary>
        /// FakeCode here is recomputed from Query on each call.
        /// </summary>
        public override string ToString() {
            return string.Format("URIScheme argument [Code: {0}, ContentId: {1}, FakeCode: {2}, Query: {3}, URL: {4}]",
                Code, ContentId, FakeCode, Query, Url);
        }
    }
}
