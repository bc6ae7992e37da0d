/*
 * Client for a CMS web API. It builds versioned URIs from the server's API URL and sends every
 * request through DoRequest. DoRequest adds Accept and bearer-token headers, checks the machine's
 * connection through wininet, and hands the response to a handler lambda supplied by each caller.
 * The handlers turn non-success statuses into BspfWebException. They either parse JSON bodies into
 * DTOs and entities (servers, tenants, users, tags, contents) or stream zip archives into a
 * per-user cache directory, using ETag conditional requests. CreateSession stores the returned
 * access token on the instance, so later calls on the same instance send that token instead of the
 * context's login token.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Velvitia.Lib.Common.Util;
using Newtonsoft.Json.Linq;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using log4net;
using System.Collections;
using System.Diagnostics;

using Newtonsoft.Json;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// ICmsInterface implementation bound to one context and one server. Every request goes out on
    /// a fresh HttpClient created inside DoRequest, so the instance keeps no connection state
    /// between calls.
    /// </summary>
    public class NeoCmsInterfaceImpl : ICmsInterface, IDisposable
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of this class.
        /// </summary>
        private static log4net.ILog Logger = LogManager.GetLogger(typeof(NeoCmsInterfaceImpl));

        /// <summary>
        /// Supplies the API version setting, the login info used for the default token and cache
        /// paths, and the offline flag checked before logout.
        /// </summary>
        public readonly IBspfContext Context;
        /// <summary>
        /// ApiUrl is the base of every URI built by CreateUri, Origin is the base of the public
        /// viewer URLs, and Id selects the download cache directory.
        /// </summary>
        public readonly Server Server;

        /// <summary>
        /// Version is inserted after ApiUrl in every request URI. Within this class it is set only
        /// in the constructor, from context.Settings.VersionCmsApi.
        /// </summary>
        public virtual string Version
        {
            get; private set;
        }

        /// <summary>
        /// When non-null, this token takes precedence over Context.LoginInfo.AccessToken, both in
        /// DoRequest and for logout. A non-null empty string still wins, and DoRequest then sends
        /// no Authorization header at all. CreateSession assigns it.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Copied onto each HttpClient when it is created, so a change affects only requests sent
        /// afterwards.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        public NeoCmsInterfaceImpl(IBspfContext context, Server srv)
        {
            this.Context = context;
            this.Server = srv;
            this.Version = context.Settings.VersionCmsApi;
            // TimeSpan(hours, minutes, seconds), so the default is 60 seconds.
            this.Timeout = new TimeSpan(0, 0, 60); //1分
        }

        public virtual string CreateUri(String api, string path = null)
        {
            // Joins the parts with slashes. With ApiUrl "A" and Version "v2",
            // CreateUri("contents", "7.zip") gives "A/v2/contents/7.zip" and CreateUri("") gives
            // "A/v2". When api is empty, path is ignored. Query strings are appended by the
            // callers afterwards.
            return this.Server.ApiUrl + "/" + Version + (String.IsNullOrEmpty(api) ? "" : "/" + api + (String.IsNullOrEmpty(path) ? "" : "/" + path));
        }

        protected HttpClient CreateHttpClient()
        {
            HttpClient httpClient = HttpUtil.CreateClient(null);

            // The per-request timeout is applied to each new client here rather than to a shared
            // one.
            httpClient.Timeout = Timeout;

            return httpClient;
        }

        /// <summary>
        /// Shared send path for every API call. The bearer header is added only when autoAuthHeader
        /// is true and the caller has not already set Authorization. The token is the instance
        /// AccessToken if non-null, otherwise the context's. The handler's result becomes the
        /// return value, and a null handler yields default(T). When the wininet check reports no
        /// connection, an HttpRequestException without a message is thrown before anything is sent.
        /// </summary>
        public async Task<T> DoRequest<T>(HttpRequestMessage req, Func<HttpResponseMessage, Task<T>> resHandler, bool autoAuthHeader = true)
        {
            req.Headers.Accept.ParseAdd("*/*");
            if (autoAuthHeader && req.Headers.Authorization == null)
            {
                // Null, not empty, decides the fallback: AccessToken "" blocks the context token,
                // and the IsNullOrEmpty check below then skips the header.
                string token = AccessToken == null ? Context.LoginInfo.AccessToken : AccessToken;
                if (!string.IsNullOrEmpty(token))
                {
                    req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }
            }

            Logger.Debug("Request '" + req.RequestUri + "'");

            int flags;
            // The connection flags are written into flags but only the boolean result decides
            // whether the request is sent.
            bool online = InternetGetConnectedState(out flags, 0);
            if (online == true)
            {
                // ResponseHeadersRead returns as soon as headers arrive, leaving the body unread.
                // Because the client and the response are disposed when the handler's task
                // finishes, every handler must read or copy the body before it returns. This is
                // why the download handlers copy the stream inside the lambda.
                using (var http = CreateHttpClient())
                using (var res = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
                {
                    return resHandler != null ? await resHandler(res) : default(T);
                }
            }
            else
            {
                Logger.Debug("WEB API can not call '/' There is no Internet connection.");
                throw new HttpRequestException();
            }
        }
        /// <summary>
        /// Reads the whole body into memory as a string. Callers use it only for JSON payloads.
        /// </summary>
        public async Task<string> ReadResponseBody(HttpResponseMessage res)
        {
            return await res.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Builds only method and URI. Accept and Authorization headers are added later in
        /// DoRequest.
        /// </summary>
        public HttpRequestMessage CreateBasicRequestMesage(HttpMethod method, string uri)
        {
            return new HttpRequestMessage(method, uri);
        }

        public String GetFolderViewUrl(LoginUserDto auth, string contentId)
        {
            // Viewer URL built from Origin, not ApiUrl: Origin "O" and id "5" give
            // "O/public/folders/5".
            return this.Server.Origin + "/public/folders/" + contentId;
        }

        public String GetContentDetailUrl(LoginUserDto auth, string contentId)
        {
            // Same form as the folder URL but under "/public/contents/".
            return this.Server.Origin + "/public/contents/" + contentId;
        }

        //
        // サーバーチェック
        //
        public async Task<Server> CheckServer()
        {
            // GET on the bare versioned root ("ApiUrl/Version"). The final false argument to
            // DoRequest keeps it unauthenticated, so it can probe a server before any login.
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri(""));

            Logger.Debug("WEB API  call '/' (checkServer).");

            return await DoRequest(req, async res =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    // This throw sits outside the second try block, so an HTTP error reaches the
                    // caller instead of being swallowed by the catch below.
                    throw new BspfWebException(res);
                }

                try
                {
                    // The key comparison is exact and case-sensitive over the response headers.
                    // When the header is absent, FirstOrDefault yields a default pair whose Value
                    // is null, which the next check catches.
                    var portalHeader = res.Headers.FirstOrDefault(h => h.Key == "X-Neo-V8-Mobile-Portal");
                    if (portalHeader.Value == null)
                    {
                        // Responses without the portal header take this rejection path. The body
                        // is never read in that case.
                        return await Task.Run(AsyncUtil.GetFunctionNull<Server>());
                    }

                    string thost = portalHeader.Value.FirstOrDefault();
                    if (thost == null)
                    {
                        return await Task.Run(AsyncUtil.GetFunctionNull<Server>());
                    }

                    string resj = await ReadResponseBody(res);

                    var jsvr = JObject.Parse(resj);
                    var vrId = JsonUtil.OptString(jsvr, "id");
                    var vrHost = JsonUtil.OptString(jsvr, "host");
                    var vrName = JsonUtil.OptString(jsvr, "name");
                    var vrTarget = JsonUtil.OptString(jsvr, "sso_target_url");

                    // All three of id, name and host must be non-empty; sso_target_url is optional
                    // and may stay null.
                    if (string.IsNullOrEmpty(vrId) || string.IsNullOrEmpty(vrName) || string.IsNullOrEmpty(vrHost))
                    {
                        Logger.Info("In checkServer, any info is null (id: " + vrId + ", name: " + vrName + ", host: " + vrHost + ")");
                        return await Task.Run(AsyncUtil.GetFunctionNull<Server>());
                    }

                    // Plain string equality, done before any trimming, so header "h/" against body
                    // host "h" is rejected.
                    if (thost != vrHost)
                    {
                        Logger.Info("In checkServer, host is not the same as X-Neo-V8-Mobile-portal (" + vrHost + " != " + thost + ")");
                        return await Task.Run(AsyncUtil.GetFunctionNull<Server>());
                    }

                    // vrHost is known non-empty here, and trailing slashes are removed so Origin
                    // has the same form that ParseServer produces.
                    Server srv = new Server()
                    {
                        Origin = vrHost == null ? vrHost : vrHost.TrimEnd('/'),
                        Name = vrName,
                        ServerUuid = Server.GetUuidFromIdInCms(vrId),
                        SsoTarget = vrTarget
                    };
                    return srv;
                }
                catch (Exception e)
                {
                    // Any failure after the status check, such as malformed JSON in the body, is
                    // logged as a warning and not rethrown. Control falls through to the rejection
                    // return below.
                    Logger.Warn("Server check failure. " + e.Message);
                }
                return await Task.Run(AsyncUtil.GetFunctionNull<Server>());
            }, false);
        }

        //
        // ログアウト
        //
        public async Task<LogoutInfoDto> RequestLogout(LogoutInfoDto logoutInfo)
        {
            // Skips the network entirely when the caller is not logged in on the server, when no
            // token is available under the same precedence as the request uses, or when the
            // context is offline. Otherwise the request runs on a thread-pool task.
            if (!logoutInfo.isServerLoggedIn || !hasAccessToken(logoutInfo) || this.Context.IsOffline)
            {
                return null;
            }
            return await Task.Run(() => RequestLogoutAsynchronous(logoutInfo));
        }

        //
        // ログアウト
        //
        async Task<LogoutInfoDto> RequestLogoutAsynchronous(LogoutInfoDto logoutInfo)
        {
            // The URI comes from logoutInfo.apiUrl rather than this.Server, so a session on a
            // server other than the bound one can be ended. Version still comes from this
            // instance.
            var req = CreateBasicRequestMesage(HttpMethod.Delete, logoutInfo.apiUrl + "/" + Version + "/session");

            // Set explicitly because DoRequest is called with autoAuthHeader false. The token
            // choice matches hasAccessToken, so an instance token takes precedence over the one in
            // logoutInfo.
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AccessToken == null ? logoutInfo.accessToken : AccessToken);
            Logger.Debug("WEB API call 'session' for logout. ServerUrl: " + logoutInfo.serverOriginName + ", User: " + logoutInfo.loginName);

            return await DoRequest<LogoutInfoDto>(req, async res =>
            {
                // Only 204 No Content counts as a completed logout. Any other status is logged at
                // info level and no exception is raised, and both branches return the same value,
                // so the caller cannot tell the outcomes apart from the result.
                if (res.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    Logger.Info("Logout has completed.");
                }
                else
                {
                    Logger.Info("Failed to request logout.", new Exception(res.ToString()));
                }
                return await Task.Run(AsyncUtil.GetFunctionNull<LogoutInfoDto>());
            }, false);

        }

        private bool hasAccessToken(LogoutInfoDto logoutInfo)
        {
            // Mirrors the token choice on the logout request. A non-null but empty instance
            // AccessToken counts as no token even if logoutInfo carries one.
            return !string.IsNullOrEmpty(AccessToken == null ? logoutInfo.accessToken : AccessToken);
        }

        //
        // 設定
        //
        public async Task<SettingDto> GetSettings()
        {
            // Authenticated GET on "settings". The body describes the current portal with its
            // tenant attributes and the list of available portals.
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri("settings"));

            return await DoRequest(req, async res =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                try
                {
                    SettingDto dto = new SettingDto();
                    var resj = await ReadResponseBody(res);

                    var json = JObject.Parse(resj);
                    {
                        var jportal = JsonUtil.OptObject(json, "current_portal");
                        if (jportal != null)
                        {
                            // ParseServer returns non-null for a non-null object, so
                            // CurrentPortal.ServerUuid can be read safely below.
                            dto.CurrentPortal = this.ParseServer(jportal);

                            var jattrs = JsonUtil.OptObject(jportal, "attributes");
                            if (jattrs != null)
                            {
                                // The same attributes object feeds both the tenant server settings
                                // and the tenant. Both are then cross-linked so the settings
                                // reference the portal and the tenant.
                                var o = ParseTenantServerSetting(jattrs);
                                o.ServerUuid = dto.CurrentPortal.ServerUuid;
                                o.Server = dto.CurrentPortal;
                                dto.TenantSetting = o;
                                dto.CurrentTenant = this.ParseTenant(jattrs);
                                o.Tenant = dto.CurrentTenant;
                            }
                        }
                    }

                    JArray jportals = JsonUtil.OptArray(json, "portals");
                    if (jportals == null)
                    {
                        dto.Portals = new List<Server>(0);
                        return dto;
                    }
                    List<Server> portals = new List<Server>(jportals.Count);
                    foreach (JToken jportal in jportals)
                    {
                        // Elements that are not objects become null through "as", ParseServer
                        // returns null for them, and they are skipped.
                        var jobj = jportal as JObject;
                        Server srv = ParseServer(jobj);
                        if (srv != null)
                        {
                            portals.Add(srv);
                        }
                    }
                    dto.Portals = portals;
                    return dto;
                }
                catch (Exception e)
                {
                    // Parse failures are rethrown as IOException with the original as inner
                    // exception. HTTP errors stay BspfWebException because that throw is outside
                    // this try.
                    throw new IOException(e.Message, e);
                }
            });

        }

        //
        // セッションの作成
        //
        public async Task<SessionDto> CreateSession(string sessionId)
        {
            // Form-encoded body. WebUtility.UrlEncode turns "a b" into "a+b", giving
            // "session_id=a+b".
            string body = "session_id=" + System.Net.WebUtility.UrlEncode(sessionId);

            var req = CreateBasicRequestMesage(HttpMethod.Post, CreateUri("session"));
            req.Content = new System.Net.Http.StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");

            return await DoRequest(req, async res =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                var resj = await ReadResponseBody(res);

                var json = JObject.Parse(resj);
                // Missing or non-positive expires_in falls back to 24 hours. For example, 3600
                // gives an expiry of now plus one hour. Times use local DateTime.Now.
                var expiresIn = JsonUtil.OptInt(json, "expires_in", -1);

                var ret = new SessionDto();
                ret.AccessToken = JsonUtil.OptString(json, "access_token");
                ret.Credentials = JsonUtil.OptString(json, "credentials");
                ret.ExpiredAt = expiresIn <= 0 ? DateTime.Now + new TimeSpan(24, 0, 0) : DateTime.Now + new TimeSpan(0, 0, expiresIn);

                // Every later call on this instance now authenticates with this token. If
                // access_token was absent it becomes null again, and DoRequest falls back to the
                // context token.
                this.AccessToken = ret.AccessToken;

                var juser = JsonUtil.OptObject(json, "user");
                if (juser != null)
                {
                    var user = this.ParseUser(juser);
                    ret.User = user;

                    // Tags are read from inside the user object, so a response without "user"
                    // leaves both tag lists unset.
                    this.SetupTagsTo(ret, JsonUtil.OptObject(juser, "tags"));
                }

                return ret;
            });
        }

        /// <summary>
        /// Maps the CMS user object onto a User entity. The nested role, group and tenant objects
        /// are optional, and each is copied only when present.
        /// </summary>
        private User ParseUser(JObject juser)
        {
            var user = new User()
            {
                LoginName = JsonUtil.OptString(juser, "login"),
                Name = JsonUtil.OptString(juser, "name"),
                State = JsonUtil.OptString(juser, "state"),
                NameKana = JsonUtil.OptString(juser, "name_kana"),
                Email = JsonUtil.OptString(juser, "email"),
                UserUuid = User.GetUuidFromIdInCms(JsonUtil.OptString(juser, "id")),
            };
            // When the key is absent, the default is DATE_BEGIN formatted as a string and parsed
            // back, both in the current culture. Any value that does not parse also falls back to
            // DATE_BEGIN.
            try { user.ValidPeriodStartAt = DateTime.Parse(JsonUtil.OptString(juser, "valid_period_start", AbsBspfEntity.DATE_BEGIN.ToString())); }
            catch { user.ValidPeriodStartAt = AbsBspfEntity.DATE_BEGIN; }
            // Same fallback scheme for the end of the validity period, using DATE_END.
            try { user.ValidPeriodEndAt = DateTime.Parse(JsonUtil.OptString(juser, "valid_period_end", AbsBspfEntity.DATE_END.ToString())); }
            catch { user.ValidPeriodEndAt = AbsBspfEntity.DATE_END; }
            {
                var o = JsonUtil.OptArray(juser, "user_attributes");
                if (o != null)
                {
                    // Attributes are kept as raw JSON text rather than mapped to fields.
                    user.AttributesJson = JsonUtil.Stringify(o);
                }
            }

            {
                var o = JsonUtil.OptObject(juser, "role");
                if (o != null)
                {
                    user.RoleId = JsonUtil.OptInt(o, "id");
                    user.RoleName = JsonUtil.OptString(o, "name");
                    user.RoleCode = JsonUtil.OptString(o, "code");
                }
            }

            {
                var o = JsonUtil.OptObject(juser, "group");
                if (o != null)
                {
                    user.GroupId = JsonUtil.OptInt(o, "id");
                    user.GroupName = JsonUtil.OptString(o, "name");
                    user.GroupCode = JsonUtil.OptString(o, "code");
                }
            }

            {
                var o = JsonUtil.OptObject(juser, "tenant");
                if (o != null)
                {
                    // ParseTenant is given the user's tenant object, which usually lacks
                    // current_tenant_id, so its "id" fallback supplies the tenant uuid.
                    var tenant = this.ParseTenant(o);
                    if (tenant != null)
                    {
                        user.Tenant = tenant;
                        user.TenantId = tenant.Id;
                    }
                }
            }
            return user;
        }

        /// <summary>
        /// Fills the individual and common tag lists of the session from the user's "tags" object.
        /// A missing array leaves the matching list on ret untouched.
        /// </summary>
        private void SetupTagsTo(SessionDto ret, JObject jtags)
        {
            if (jtags == null)
            {
                return;
            }

            {
                var o = JsonUtil.OptArray(jtags, "individual");
                if (o != null)
                {
                    var arr = new List<Tag>(o.Count);
                    foreach (var v in o)
                    {
                        // Empty or non-string entries are dropped, so ["a", ""] yields a single
                        // tag "a".
                        var s = JsonUtil.OptString(v);
                        if (!string.IsNullOrEmpty(s))
                        {
                            var tag = new Tag()
                            {
                                TagName = s,
                                TagType = (int)TagType.INDIVIDUAL,
                            };
                            arr.Add(tag);
                        }
                    }
                    ret.TagsIndividual = arr;
                }
            }

            {
                // Same handling as the individual list, but the tags are typed COMMON.
                var o = JsonUtil.OptArray(jtags, "common");
                if (o != null)
                {
                    var arr = new List<Tag>(o.Count);
                    foreach (var v in o)
                    {
                        var s = JsonUtil.OptString(v);
                        if (!string.IsNullOrEmpty(s))
                        {
                            var tag = new Tag()
                            {
                                TagName = s,
                                TagType = (int)TagType.COMMON,
                            };
                            arr.Add(tag);
                        }
                    }
                    ret.TagsCommon = arr;
                }
            }
        }

        //
        // コンテンツのダウンロード
        //
        public async Task<FileInfo> DownloadContent(LoginUserDto auth, string uuid, string etag = null)
        {
            // フォルダでなければバイナリと扱う
            if (uuid == "f-new_arrivals")
            {
                // The pseudo id "f-new_arrivals" bypasses the content endpoint and downloads the
                // new-arrivals archive instead.
                return await DownloadNewArrivalList(auth, etag);
            }
            if (uuid == "f-common_materials")
            {
                // Likewise "f-common_materials" goes to the common materials archive.
                return await DownloadCommonMaterials(auth, etag);
            }

            // Uuids recognised as folders are requested from the folders endpoint, and all others
            // as binary contents.
            ContentDownloadingArgument arg = new ContentDownloadingArgument()
            {
                LoginInfo = auth,
                ContentId = ContentUtil.GetIdInCms(uuid),
                ContentType = ContentUtil.IsUuidFolder(uuid) ? Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.Folder : Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.Binary,
                ETag = etag,
            };

            // Applied after the folder check, so the root pseudo id is downloaded as the top page
            // rather than as an ordinary folder.
            if (uuid == "f-root")
            {
                arg.ContentType = Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.TopPage;
            }

            // Only the archive file is returned; the new ETag and content type carried by the
            // result are dropped at this level.
            return (await this.DownloadContent(arg)).Archive;
        }

        #region ダウンロード

        //
        // コンテンツのダウンロード
        //
        public async Task<ContentDownloadingResult> DownloadContent(ContentDownloadingArgument arg)
        {
            if (arg == null)
            {
                // A null argument is rejected before any other check, since every later step reads
                // from it.
                throw new ArgumentException("arg is required.");
            }
            if (arg.LoginInfo == null)
            {
                // Without explicit login info, the context's login is used, which also picks the
                // cache directory below.
                arg.LoginInfo = this.Context.LoginInfo;
            }
            // The new-arrivals and common-resource flags are checked before the content type and
            // use their dedicated endpoints. Their results carry only Archive, with no ETag.
            if (arg.IsNewArrivalList)
            {
                var res = new ContentDownloadingResult();
                res.Archive = await this.DownloadNewArrivalList(arg.LoginInfo, arg.ETag);
                return res;
            }
            if (arg.IsCommonResource)
            {
                var res = new ContentDownloadingResult();
                res.Archive = await this.DownloadCommonMaterials(arg.LoginInfo, arg.ETag);
                return res;
            }
            if (arg.ContentType == null)
            {
                // A missing content type defaults to Binary, so IsFolder below selects the
                // contents endpoint.
                arg.ContentType = Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.Binary;
            }

            var target = arg.ActualTarget;

            // The uuid is used only in log messages and the cache file name. The request path uses
            // the raw target.
            var tuuid = arg.IsFolder ? ContentUtil.GetUuidOfFolder(target) : ContentUtil.GetUuidOfContent(target);
            // For a folder target "12", the URI is "ApiUrl/Version/folders/12.zip?encrypted=true";
            // contents use "contents" instead of "folders".
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri(arg.IsFolder ? "folders" : "contents", target + ".zip") + "?encrypted=true");

            if (arg.ETag != null)
            {
                // Sends the stored ETag as If-None-Match so an unchanged archive is answered with
                // 304 and no body.
                req.Headers.IfNoneMatch.Add(HttpUtil.CreateEtagValueFromRawString(arg.ETag, false));
            }

            return await this.DoRequest(req, async res =>
            {
                if (res.StatusCode == System.Net.HttpStatusCode.NotModified)
                {
                    Logger.InfoFormat("The downloading content is NotModified ({0}, etag: {1}).", tuuid, arg.ETag);
                    // On 304 nothing is written, and the result carries the caller's ETag so it
                    // can be stored again unchanged.
                    return new ContentDownloadingResult() { ETag = arg.ETag };
                }
                try
                {
                    res.EnsureSuccessStatusCode();
                    Logger.InfoFormat("The downloading content is modified so saveing process is executing ({0}, etag: {1}).", tuuid, arg.ETag);
                }
                catch
                {
                    throw new BspfWebException(res);
                }


                // The cache directory depends on the user and the server. The Ticks suffix makes
                // repeated downloads of the same content land in distinct files.
                var cacheDir = this.Context.Settings.GetPathOfArchiveCacheDownloading(arg.LoginInfo.UserId, this.Server.Id);
                string fname = "content-" + tuuid + "-" + DateTime.Now.Ticks + ".zip";
                var fileInfo = new FileInfo(Path.Combine(cacheDir.FullName, fname));

                // The copy must finish inside the handler because DoRequest disposes the response
                // once the handler returns. File.Create overwrites any existing file with the same
                // name.
                using (Stream responseStream = await res.Content.ReadAsStreamAsync())
                using (Stream stream = System.IO.File.Create(fileInfo.FullName))
                {
                    await responseStream.CopyToAsync(stream);
                }

                var r = new ContentDownloadingResult();
                r.Archive = fileInfo;
                // Left null when the server sends no ETag; otherwise the Tag property keeps the
                // quoted form as sent.
                r.ETag = res.Headers.ETag == null ? null : res.Headers.ETag.Tag;
                r.ContentType = arg.ContentType;
                return r;
            });
        }

        #endregion

        //
        // 新着一覧の取得
        //
        public async Task<IList<Content>> GetNewArrivals(params Content[] contents)
        {
            // A null or empty argument list returns an empty list without contacting the server.
            if (contents == null || contents.Length <= 0)
            {
                return new List<Content>(0);
            }

            var req = CreateBasicRequestMesage(HttpMethod.Post, CreateUri("new_arrivals"));

            var json = new JObject();
            var arr = new JArray();
            foreach (var c in contents)
            {
                var jobj = new JObject();
                // Builds {"resources":[{"id":..., "type":...}, ...]}, with one entry per content.
                // "type" is omitted when the content has no type.
                jobj.Add("id", JsonUtil.CreateStringValue(ContentUtil.GetIdInCms(c.ContentUuid)));
                if (c.ContentType != null)
                {
                    jobj.Add("type", JsonUtil.CreateStringValue(c.ContentType));
                }
                arr.Add(jobj);
            }
            json.Add("resources", arr);
            req.Content = new System.Net.Http.StringContent(JsonUtil.Stringify(json), Encoding.UTF8, "application/json");

            return await this.DoRequest(req, async res =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                var resj = await ReadResponseBody(res);

                JObject json1 = JObject.Parse(resj);
                JArray arr1 = JsonUtil.OptArray(json1, "resources");
                // A missing or empty "resources" array yields an empty list rather than null.
                if (arr1 == null || arr1.Count <= 0)
                {
                    return new List<Content>(0);
                }

                List<Content> resources = new List<Content>(arr1.Count);

                foreach (var jres in arr1)
                {
                    if (jres == null)
                    {
                        continue;
                    }

                    var json2 = JsonUtil.OptObject(jres);
                    // is_present defaults to true. An absent resource is marked NotFound whatever
                    // its "status" says; otherwise the status defaults to the OK code.
                    var isPresent = JsonUtil.OptBool(json2, "is_present", true);
                    var res1 = ContentUtil.CreateFromJson(json2, false);
                    res1.ContentStatus = isPresent ? JsonUtil.OptString(json2, "status", ContentStatus.OK.Code) : ContentStatus.NotFound.Code;
                    // The CMS's own update time replaces UpdatedAt when it is present.
                    res1.UpdatedAt = res1.LastUpdatedOnCmsAt.HasValue ? res1.LastUpdatedOnCmsAt.Value : res1.UpdatedAt;
                    resources.Add(res1);
                }

                return resources;
            });
        }

        //
        // アイテムの数の取得
        //
        public async Task<CountOfItemsDto> GetCountOfItemsDto(CountOfItemsRequest request)
        {
            string path = "folders/";

            var argFolder = request.FolderId;
            // Without a folder id, the count is derived from a new-arrivals lookup of the single
            // content named by ContentId, treated as binary.
            if (String.IsNullOrEmpty(request.FolderId))
            {
                var tc = new Content() { ContentUuid = ContentUtil.GetUuidOfContent(request.ContentId), ContentTypeAsContentType = ContentType.Binary };
                var tmpCs = await this.GetNewArrivals(tc);

                return new CountOfItemsDto(tmpCs, null);
            }

            // bool.ToString gives "True" or "False", hence ToLower. For example, folder "9" gives
            // "folders/9/resource_counts?include_list=true".
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri(path + argFolder + "/resource_counts?include_list=" + request.IsListIncluded.ToString().ToLower()));
            return await this.DoRequest(req, async res =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                var resj = await ReadResponseBody(res);

                JObject json = JObject.Parse(resj);
                var countDto = new CountOfItemsDto(json);
                return countDto;
            });
        }


        //
        // 共通アセットのダウンロード
        //
        public async Task<FileInfo> DownloadCommonMaterials(LoginUserDto auth, string etag = null)
        {
            // Fixed archive for the common materials. The If-None-Match handling matches
            // DownloadContent.
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri("common_materials.zip"));

            if (etag != null)
            {
                req.Headers.IfNoneMatch.Add(HttpUtil.CreateEtagValueFromRawString(etag, false));
            }
            return await this.DoRequest(req, async res =>
            {
                if (res.StatusCode == System.Net.HttpStatusCode.NotModified)
                {
                    Logger.InfoFormat("The common_materials is NotModified (etag: {0}).", etag);
                    // On 304 this method returns null instead of a file, so callers must treat
                    // null as unchanged.
                    return null;
                }
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }


                // auth is dereferenced only on this success path, so it must be non-null whenever
                // the server returns a new archive.
                var cacheDir = this.Context.Settings.GetPathOfArchiveCacheDownloading(auth.UserId, this.Server.Id);
                string fname = "content-common_materials-" + DateTime.Now.Ticks + ".zip";
                var fileInfo = new FileInfo(Path.Combine(cacheDir.FullName, fname));

                using (Stream responseStream = await res.Content.ReadAsStreamAsync())
                using (Stream stream = System.IO.File.Create(fileInfo.FullName))
                {
                    await responseStream.CopyToAsync(stream);

                }

                return fileInfo;
            });
        }

        //
        // 新着一覧のダウンロード
        //
        public async Task<FileInfo> DownloadNewArrivalList(LoginUserDto auth, string etag = null)
        {
            // Same flow as DownloadCommonMaterials, but for the new-arrivals archive. Null again
            // means 304 Not Modified.
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri("new_arrivals.zip"));

            if (etag != null)
            {
                req.Headers.IfNoneMatch.Add(HttpUtil.CreateEtagValueFromRawString(etag, false));
            }

            return await this.DoRequest(req, async res =>
            {
                if (res.StatusCode == System.Net.HttpStatusCode.NotModified)
                {
                    Logger.InfoFormat("The new_arrival_list is NotModified (etag: {0}).", etag);
                    return null;
                }
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }


                // The cache location and Ticks naming follow the other downloads, with a fixed
                // "new_arrivals" label in place of a uuid.
                var cacheDir = this.Context.Settings.GetPathOfArchiveCacheDownloading(auth.UserId, this.Server.Id);
                string fname = "content-new_arrivals-" + DateTime.Now.Ticks + ".zip";
                var fileInfo = new FileInfo(Path.Combine(cacheDir.FullName, fname));

                using (Stream responseStream = await res.Content.ReadAsStreamAsync())
                using (Stream stream = System.IO.File.Create(fileInfo.FullName))
                {
                    await responseStream.CopyToAsync(stream);

                }

                return fileInfo;

            });
        }

        /// <summary>
        /// Builds a Tenant from either a portal's attributes or a user's tenant object. It prefers
        /// current_tenant_id and falls back to "id", so the same parser serves both shapes. Null
        /// input gives null.
        /// </summary>
        Tenant ParseTenant(JObject jobj)
        {
            if (jobj == null)
            {
                return null;
            }

            string tid = JsonUtil.OptString(jobj, "current_tenant_id");
            if (string.IsNullOrEmpty(tid))
            {
                tid = JsonUtil.OptString(jobj, "id");
            }

            var tenant = new Tenant()
            {
                TenantUuid = Tenant.GetUuidFromIdInCms(tid),
                Name = JsonUtil.OptString(jobj, "name"),
                Code = JsonUtil.OptString(jobj, "code"),
                ContextSwitchType = JsonUtil.OptString(jobj, "context_switch_type"),
                AutoLoginFlag = NumberUtil.GetFlagInt(JsonUtil.OptBool(jobj, "auto_login", true)),
            };
            // Identity-provider fields are optional and stay unset when the object is missing.
            var tjidp = JsonUtil.OptObject(jobj, "identity_provider");
            if (tjidp != null)
            {
                tenant.IdpUrl = JsonUtil.OptString(tjidp, "url");
                tenant.IdpRealmCode = JsonUtil.OptString(tjidp, "realm_code");
                tenant.IdpNfcAuthType = JsonUtil.OptString(tjidp, "nfc_authentication_type");
                tenant.IdpDeviceAuthType = JsonUtil.OptString(tjidp, "terminal_authentication_type");
            }
            return tenant;
        }
        /// <summary>
        /// Copies the tenant-level display, offline-authentication and menu settings from the
        /// portal attributes as ints. Unlike ParseTenant, the tenant uuid comes only from
        /// current_tenant_id, with no fallback to "id".
        /// </summary>
        TenantServerSetting ParseTenantServerSetting(JObject jobj)
        {
            if (jobj == null)
            {
                return null;
            }

            return new TenantServerSetting()
            {
                TenantUuid = Tenant.GetUuidFromIdInCms(JsonUtil.OptString(jobj, "current_tenant_id")),
                NotificationIconDisplayFlag = JsonUtil.OptInt(jobj, "notification_icon_display_enabled"),
                NotificationIconDisplayPeriod = JsonUtil.OptInt(jobj, "notification_icon_display_period"),
                OfflineAuthenticationFlag = JsonUtil.OptInt(jobj, "offline_authentication_enabled"),
                OfflineAuthenticationValidPeriod = JsonUtil.OptInt(jobj, "offline_authentication_valid_period"),
                MenuControlLoginUsername = JsonUtil.OptInt(jobj, "menu_control_login_username"),
                MenuControlContentSearch = JsonUtil.OptInt(jobj, "menu_control_content_search"),
                MenuControlAlreadyDownloadedContents = JsonUtil.OptInt(jobj, "menu_control_already_downloaded_contents"),
                MenuControlDownloadHistory = JsonUtil.OptInt(jobj, "menu_control_download_history"),
                MenuControlEnd = JsonUtil.OptInt(jobj, "menu_control_end"),
                SettingControlVersion = JsonUtil.OptInt(jobj, "setting_control_version"),
                SettingControlAssetManagementNumber = JsonUtil.OptInt(jobj, "setting_control_asset_management_number"),
                SettingControlSiteCollectivelyDownload = JsonUtil.OptInt(jobj, "setting_control_site_collectively_download"),
            };
        }
        /// <summary>
        /// Converts a portal JSON object into a Server. Its type is always BserverOnCloud, and null
        /// input returns null.
        /// </summary>
        Server ParseServer(JObject p)
        {
            if (p == null)
            {
                return null;
            }

            {
                Server server = new Server
                {
                    ServerUuid = Server.GetUuidFromIdInCms(JsonUtil.OptString(p, "id")),
                    Name = JsonUtil.OptString(p, "name"),
                    Origin = JsonUtil.OptString(p, "host"),
                    ArchiveKey = JsonUtil.OptString(p, "archive_key"),
                    ArchiveKeySalt = Server.GenerateSalt(),
                    LoginRequiredFlag = JsonUtil.OptInt(p, "is_available_only_after_login"),
                    ServerType = (int)ServerType.BserverOnCloud
                };

                if (server.Origin != null)
                {
                    // Trailing slashes are removed so Origin matches the form built in CheckServer
                    // and the URL builders can append "/public/...".
                    server.Origin = server.Origin.TrimEnd('/');
                }

                string archiveKey = JsonUtil.OptString(p, "archive_key");
                if (!string.IsNullOrEmpty(archiveKey))
                {
                    // The UTF-8 bytes of the archive key are encrypted with this server's salt
                    // bytes. A missing or empty key leaves ArchiveKeyAsBytes unset.
                    server.ArchiveKeyAsBytes = EncryptUtil.Encrypt(Encoding.UTF8.GetBytes(archiveKey), server.ArchiveKeySaltAsBytes);
                }

                return server;
            }
        }

        /// <summary>
        /// Posts HTML-app logs to "htmlapp_logs/bulk_create" as JSON wrapped in a
        /// LogSendingArgument. A non-success status throws BspfWebException, and the status code
        /// returned by the handler is discarded.
        /// </summary>
        public async Task UploadHtmlAppLog(IEnumerable<HtmlAppLog> list)
        {
            var req = CreateBasicRequestMesage(HttpMethod.Post, CreateUri("htmlapp_logs", "bulk_create"));
            var arg = new LogSendingArgument<HtmlAppLog>()
            {
                Logs = list
            };
            // Serialization uses the Cordova JsonUtil, not the Bspf JsonUtil used elsewhere in
            // this class for parsing responses.
            var data = Com.Pelvitia.Cordova.Lib.Util.JsonUtil.Serialize(arg);
            req.Content = new System.Net.Http.StringContent(data, Encoding.UTF8, "application/json");

            // The full JSON is concatenated into the log only when debug logging is enabled.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("htmlapp_logs the JSON is" + Environment.NewLine + data);
            }

            await this.DoRequest(req, async (res) =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                return res.StatusCode;
            });
        }

        /// <summary>
        /// Same flow as UploadHtmlAppLog, but for operation logs posted to
        /// "operation_logs/bulk_create".
        /// </summary>
        public async Task UploadOperationAppLog(IEnumerable<OperationLog> list)
        {
            var req = CreateBasicRequestMesage(HttpMethod.Post, CreateUri("operation_logs", "bulk_create"));
            var arg = new LogSendingArgument<OperationLog>()
            {
                Logs = list
            };
            var data = Com.Pelvitia.Cordova.Lib.Util.JsonUtil.Serialize(arg);

            req.Content = new System.Net.Http.StringContent(data, Encoding.UTF8, "application/json");

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("operation_logs the JSON is" + Environment.NewLine + data);
            }

            await this.DoRequest(req, async (res) =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                return res.StatusCode;
            });
        }

        /// <summary>
        /// Sends the log bytes unchanged as the request body. ByteArrayContent sets no
        /// Content-Type, and none is added here.
        /// </summary>
        public async Task UploadApplicationLog(byte[] log)
        {
            var req = CreateBasicRequestMesage(HttpMethod.Post, CreateUri("application_logs"));
            req.Content = new System.Net.Http.ByteArrayContent(log);

            await this.DoRequest(req, async (res) =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();
                }
                catch
                {
                    throw new BspfWebException(res);
                }

                return res.StatusCode;
            });
        }

        //
        // メッセージの取得
        //
        public async Task<string> GetMessageJson(LoginUserDto auth, string etag = null)
        {
            var req = CreateBasicRequestMesage(HttpMethod.Get, CreateUri("messages"));
            // The header is added only for a non-empty ETag, whereas the download methods add it
            // for any non-null value.
            if (!String.IsNullOrEmpty(etag))
            {
                req.Headers.IfNoneMatch.Add(HttpUtil.CreateEtagValueFromRawString(etag, false));
            }


            return await DoRequest(req, async res =>
            {
                try
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.NotModified)
                    {
                        Logger.InfoFormat("The messages is NotModified (etag: {0}).", etag);
                        // Null means the messages are unchanged since the given ETag.
                        return null;
                    }

                    res.EnsureSuccessStatusCode();

                    return await res.Content.ReadAsStringAsync(); 
                }
                catch
                {
                    throw new BspfWebException(res);
                }
            });
        }

        //
        // コンテンツ一覧の取得
        //
        public async Task<ContentApiListContentsResultDto> GetContents(LoginUserDto auth, string contentIdCode, string folderIdCode, string categoryIdCode)
        {
            List<string> argList = new List<string>();

            // Each filter is sent only when it is not blank, so a call with all three blank
            // requests the unfiltered list.
            if (!string.IsNullOrWhiteSpace(contentIdCode))
            {
                argList.Add("contents_id_code=" + Uri.EscapeUriString(contentIdCode));
            }
            if (!string.IsNullOrWhiteSpace(folderIdCode))
            {
                argList.Add("folder_id_code=" + Uri.EscapeUriString(folderIdCode));
            }
            if (!string.IsNullOrWhiteSpace(categoryIdCode))
            {
                argList.Add("category_id_code=" + Uri.EscapeUriString(categoryIdCode));
            }

            string requestUri = CreateUri("contents.json");

            // The first parameter is prefixed with "?" and the rest with "&". For example, folder
            // "F1" and category "C2" give "contents.json?folder_id_code=F1&category_id_code=C2".
            for(int i =0; i < argList.Count; i++)
            {
                if(i == 0)
                {
                    requestUri += "?";
                }
                else
                {
                    requestUri += "&";
                }
                requestUri += argList[i];
            }

            Logger.Debug("WEB API  call '/" + requestUri + "'.");

            var req = CreateBasicRequestMesage(HttpMethod.Get, requestUri);

            return await DoRequest(req, async res =>
            {
                try
                {
                    res.EnsureSuccessStatusCode();

                    var resj = await ReadResponseBody(res);

                    JObject jres = JObject.Parse(resj);

                    ContentApiListContentsResultDto dto = parseListContentResult(jres);

                    return dto;
                }
                catch
                {
                    throw new BspfWebException(res);
                }
            });
        }

        /// <summary>
        /// Maps the list response: "status", the optional "errors" array, and "count" and
        /// "contents" from the "result" object.
        /// </summary>
        private ContentApiListContentsResultDto parseListContentResult(JObject jres)
        {
            ContentApiListContentsResultDto dto = new ContentApiListContentsResultDto();

            dto.Status = JsonUtil.OptString(jres, "status");

            JArray arr = JsonUtil.OptArray(jres, "errors");
            JObject jsonResult = JsonUtil.OptObject(jres, "result");

            dto.Count = JsonUtil.OptInt(jsonResult, "count");

            JArray items = JsonUtil.OptArray(jsonResult, "contents");

            // Errors is set only for a non-empty array, while Contents is set whenever the array
            // exists, even when it is empty.
            if (arr != null && 0 < arr.Count)
            {
                List<ContentApiMessageDto> errors = new List<ContentApiMessageDto>();
                // Each element is cast to JObject; a non-object element throws, which GetContents
                // turns into BspfWebException.
                foreach (JObject error in arr)
                {
                    ContentApiMessageDto dto1 = new ContentApiMessageDto();

                    dto1.Code = JsonUtil.OptString(error, "code");
                    dto1.Message = JsonUtil.OptString(error, "message");

                    errors.Add(dto1);
                }

                dto.Errors = errors;
            }

            if (items != null)
            {
                List<ContentApiContentDto> contents = new List<ContentApiContentDto>();
                foreach (JObject item in items)
                {
                    ContentApiContentDto contentDto = new ContentApiContentDto();                    

                    contentDto.ContentName = JsonUtil.OptString(item, "name");
                    contentDto.ContentType = JsonUtil.OptString(item, "type");
                    contentDto.CategoryId = JsonUtil.OptNullableLong(item, "category_id");
                    contentDto.CategoryCode = JsonUtil.OptString(item, "category_code");
                    contentDto.UpdatedAt = JsonUtil.OptString(item, "updated_at");
                    contentDto.ContentId = JsonUtil.OptNullableLong(item, "id");
                    contentDto.ContentCode = JsonUtil.OptString(item, "code");
                    contentDto.FolderId = JsonUtil.OptNullableLong(item, "folder_id");
                    contentDto.FolderCode = JsonUtil.OptString(item, "folder_code");
                    contentDto.FolderName = JsonUtil.OptString(item, "folder_name");
                    // Nullable readers keep a missing field distinct from zero in the DTO.
                    contentDto.IsDownloadable = JsonUtil.OptNullableInt(item, "is_downloadable");
                    contentDto.RetentionPeriod = JsonUtil.OptNullableInt(item, "retention_period");
                    contentDto.Size = JsonUtil.OptNullableLong(item, "size");

                    contents.Add(contentDto);
                }

                dto.Contents = contents;
            }

            return dto;
        }

        /// <summary>
        /// Releases nothing, because each HttpClient is created and disposed inside DoRequest.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Windows wininet call that reports whether the machine has a connection. dwReserved is
        /// passed as 0 by DoRequest.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);
    }
}
