/*
 * Serves JavaScript library files to a web view from the application's assets folder, choosing
 * each file by the suffix or prefix of the request path and returning it as application/javascript
 * content. LoadCachedContent tries a fixed sequence of path rules: named library files, generated
 * or bundled scripts, files under lib and lib/hca, then plugin files. Later rules run only while
 * no bytes have been found. The asset loaders share one locked dictionary cache, so a file is read
 * from disk once per manager instance, while the Cordova bundle is kept in its own volatile field.
 * The resource script is generated by reflection over resource classes and every loaded AbsCDef
 * subclass.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Velvitia.Lib.Common.Util;

namespace Com.Pelvitia.Bspf.Lib.Service.Http {
    public class ResponseContentCacheManager {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ResponseContentCacheManager));

        /// <summary>
        /// Version folder used both in the matched URL paths (/lib/v3.0/...) and in the asset
        /// directory js/lib/v3.0, so changing it moves both together.
        /// </summary>
        public const string DEFAULT_LIB_VERSION = "v3.0";

        /// <summary>
        /// Matched by a "/name" suffix anywhere in the request path and loaded from
        /// js/lib/&lt;version&gt;; jquery.js is also in JsInLib, but this list is checked first.
        /// </summary>
        public readonly string[] JsByName = {
            "native_app.js", "bspf_base.js", "bspf.js",
            "jquery.js", "cordova_plugins.js", "ncmb.min.js"
        };

        /// <summary>
        /// Served only when the path ends in /lib/name or /lib/&lt;version&gt;/name.
        /// </summary>
        public readonly string[] JsInLib = { "hca.js", "jquery.js" };

        /// <summary>
        /// Served only when the path ends in /lib/hca/name or /lib/&lt;version&gt;/hca/name, and
        /// loaded from the hca subfolder.
        /// </summary>
        public readonly string[] JsInLibHca = { "environment.js", "content.js", "bspf_htmlapp.js", "secureLocalStorage.js", "commonLocalStorage.js", "agw-api-sdk.js" };

        /// <summary>
        /// Keyed by bare file name for assets and the resource script, and by full request path for
        /// plugins; every access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, byte[]> ContentCache = new Dictionary<string, byte[]>();

        /// <summary>
        /// Volatile so the unlocked first check in LoadCordovaData sees a fully assigned array.
        /// </summary>
        private volatile byte[] _data;

        /// <summary>
        /// An empty or whitespace path ends with the same fallback as a path no rule matches.
        /// </summary>
        public virtual async Task<HttpContent> LoadCachedContent(HttpRequestMessage req, ScrambledPathInfo info, string relPath) {
            if (string.IsNullOrWhiteSpace(relPath)) {
                return await Task.Run(AsyncUtil.GetFunctionNull<HttpContent>());
            }

            byte[] data = null;
            // The first name whose "/name" suffix matches is loaded; e.g. "/app/js/bspf.js" loads
            // js/lib/v3.0/bspf.js and leaves the loop.
            foreach (string s in JsByName) {
                if (!relPath.EndsWith("/" + s)) {
                    continue;
                }

                data = await LoadAssetData(s, Path.Combine("js", "lib", DEFAULT_LIB_VERSION));
                break;
            }

            // None of these suffixes matches a JsByName entry, so at most one of the two blocks
            // assigns data.
            if (relPath.EndsWith("/bspf_resources.js")) {
                data = LoadResourcesJs();
            }
            else if (relPath.EndsWith("/cordova.js") || relPath.EndsWith("/cordova_win.js")) {
                data = LoadCordovaData();
            }
            else if (relPath.EndsWith("/bspf_bridge.js")) {
                // front ends up holding the bspf.js bytes and nativeApp the native_app.js bytes;
                // both arrays are the ones stored in the cache.
                byte[] core = await LoadAssetData("bspf.js", Path.Combine("js", "lib", DEFAULT_LIB_VERSION));
                byte[] tail = core;
                byte[] front = tail;
                    
                tail = await LoadAssetData("native_app.js", Path.Combine("js", "lib", DEFAULT_LIB_VERSION));
                byte[] nativeApp = tail;

                // A new array leaves the cached arrays untouched; with 100 and 40 bytes the result
                // is 140 bytes, with native_app.js starting at offset 100. The combined script
                // itself is not cached and is rebuilt on each request.
                data = new byte[front.Length + nativeApp.Length];
                Array.Copy(front, data, front.Length);
                Array.Copy(nativeApp, 0, data, front.Length, nativeApp.Length);
            }
            else if (relPath.EndsWith("/jquery-1.8.3.min.js")) {
                relPath = "/lib/jquery.js";
            }

            if (data == null) {
                const string libDir = "/lib/", libVerDir = "/lib/" + DEFAULT_LIB_VERSION + "/";
                foreach (var s in JsInLib) {
                    // On a matching name with a cache hit, TryGetCached fills data and the
                    // continue keeps it, because no later name can match the same path. Only a
                    // matching, uncached name reaches the disk load.
                    if ((!relPath.EndsWith(libDir + s) && !relPath.EndsWith(libVerDir + s)) || TryGetCached(s, out data)) {
                        continue;
                    }

                    data = await LoadAssetData(s, Path.Combine("js", "lib", DEFAULT_LIB_VERSION));
                    break;
                }
            }

            if (data == null) {
                // Same pattern as the lib rule; the cache key is the bare name, so an hca file
                // shares its key with any other asset of that name.
                const string hca = "/lib/hca/",hcaVerDir = "/lib/" + DEFAULT_LIB_VERSION + "/hca/";
                foreach (var s in JsInLibHca) {
                    if ((!relPath.EndsWith(hca + s) && !relPath.EndsWith(hcaVerDir + s)) || TryGetCached(s, out data)) {
                        continue;
                    }

                    data = await LoadAssetData(s, Path.Combine("js", "lib", DEFAULT_LIB_VERSION, "hca"));
                    break;
                }
            }

            if (data == null) {
                const string pluginDirName = "plugins";
                string pluginDir = "/lib/" + pluginDirName + "/";
                string pluginVerDir = "/lib/" + DEFAULT_LIB_VERSION + "/" + pluginDirName + "/";
                // With no info the page form is "/plugins/", and with a key K it is "/K/plugins/";
                // any of the four forms routes to the plugin loader.
                string pluginPageDir = (info == null ? "/" : "/" + info.Key + "/") + pluginDirName + "/";
                const string assetPluginDir = "/__static/system/js/plugins/";
                if (relPath.StartsWith(pluginDir) || relPath.StartsWith(pluginVerDir) || relPath.Contains(assetPluginDir) || relPath.Contains(pluginPageDir)) {
                    // Takes the text after the first "plugins/"; e.g.
                    // "/lib/v3.0/plugins/foo/bar.js" gives "foo/bar.js", resolved under
                    // js/lib/v3.0/plugins.
                    int pos = relPath.IndexOf(pluginDirName + "/");
                    string dirAndName = relPath.Substring(pos + (pluginDirName + "/").Length);
                    data = await LoadCordovaPluginData(relPath, dirAndName, Path.Combine("js", "lib", DEFAULT_LIB_VERSION, "plugins"));
                }
            }

            if (data != null) {
                HttpContent rt = new ByteArrayContent(data);
                rt.Headers.ContentLength = data.Length;
                rt.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/javascript");
                return rt;
            }

            return await Task.Run(AsyncUtil.GetFunctionNull<HttpContent>());
        }

        /// <summary>
        /// Load plugin data (with caching data).
        /// </summary>
        private async Task<byte[]> LoadCordovaPluginData(string relPath, string pluginDirAndName, string dirPath) {
            // Cached by the whole request path, so two URLs naming the same plugin file are read
            // and stored separately.
            byte[] cached;
            if (TryGetCached(relPath, out cached)) {
                return cached;
            }

            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string baseDir = Path.GetFullPath(Path.Combine(dir, "assets", dirPath));
            // URL separators are converted before resolving, and GetFullPath collapses ".."
            // segments.
            string target = Path.GetFullPath(Path.Combine(baseDir, pluginDirAndName.Replace('/', Path.DirectorySeparatorChar)));
            string basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The resolved file must lie under the plugin base folder, compared ignoring case;
            // e.g. "../bspf.js" resolves outside it and yields null, as does a missing file.
            if (!target.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase)) {
                return null;
            }

            var info = new FileInfo(target);
            if (!info.Exists) {
                return null;
            }
            byte[] rt;
            using (var fs = info.OpenRead()) {
                using (var ms = new MemoryStream()) {
                    await fs.CopyToAsync(ms);
                    ms.Flush();
                    rt = ms.ToArray();
                }
            }

            // If another request stored this path while this one was reading, its entry is kept
            // and this copy is returned unstored, since Add throws on a duplicate key.
            lock (ContentCache) {
                if (ContentCache.ContainsKey(relPath)) {
                    return rt;
                }

                ContentCache.Add(relPath, rt);
            }

            return rt;
        }

        private bool TryGetCached(string key, out byte[] data) {
            lock (ContentCache) {
                return ContentCache.TryGetValue(key, out data);
            }
        }

        /// <summary>
        /// Built once and cached under its file name: the file's own text followed by a function
        /// that sets bspf.MessageResources, bspf.ControlResources and bspf.CDef. A missing
        /// bspf_resources.js makes OpenRead throw.
        /// </summary>
        private byte[] LoadResourcesJs() {
            const string fname = "bspf_resources.js";
            byte[] cached;
            if (TryGetCached(fname, out cached)) {
                return cached;
            }

            var sb = new StringBuilder(8192);
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string targetPath = Path.Combine(dir, "assets", "js", "lib", DEFAULT_LIB_VERSION, fname);
            var info = new FileInfo(targetPath);
            using (var sr = new StreamReader(new BufferedStream(info.OpenRead()))) {
                sb.AppendLine(sr.ReadToEnd());
            }

            sb.AppendLine();
            sb.AppendLine("(function() {");
            sb.AppendLine("; bspf.MessageResources = {");
            var dt = typeof(MessageResources);
            foreach (var prop in dt.GetProperties()) {
                // Each property becomes a lowercased quoted key with its escaped value, read as
                // static, and each line ends in a comma.
                var key = prop.Name.ToLower();
                sb.AppendLine("\"" + key + "\" : \"" + JsonUtil.Escape(prop.GetValue(null)) + "\",");
            }

            // The closing entry absorbs the comma after the last property, so the object literal
            // stays well formed even with no properties.
            sb.AppendLine("_dummy : null };");

            sb.AppendLine("; bspf.ControlResources = {");
            dt = typeof(ControlResources);
            foreach (var prop in dt.GetProperties()) {
                var key = prop.Name.ToLower();
                sb.AppendLine("\"" + key + "\" : \"" + JsonUtil.Escape(prop.GetValue(null)) + "\",");
            }

            sb.AppendLine("_dummy : null };");

            sb.AppendLine("bspf.CDef = {");
            sb.AppendLine(LoadCDefJson());
            sb.AppendLine("};");
            
            sb.AppendLine("})();");

            var byteData = Encoding.UTF8.GetBytes(sb.ToString());
            // Two first requests may both build the script; the indexer then overwrites rather than
            // throws.
            lock (ContentCache) {
                ContentCache[fname] = byteData;
            }
            return byteData;
        }

        /// <summary>
        /// Returns the body of bspf.CDef: one unquoted member per AbsCDef subclass, separated by ",
        /// ", each opening with "__dummy" : null so that every code line can start with a comma.
        /// </summary>
        private string LoadCDefJson() {
            // Scans every loaded assembly for AbsCDef subclasses; of an assembly with types that
            // cannot be loaded (a dependency missing), the loadable ones are scanned.
            var typeList =
                AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(t => { try { return t.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .Where(x => x.IsClass && x.IsSubclassOf(typeof(AbsCDef)));

            var sb = new StringBuilder(10240);
            typeList.ToList().ForEach(t => {
                string name = t.Name;
                if (sb.Length > 0) {
                    sb.Append(", ");
                }

                sb.AppendLine(name + " : {  \"__dummy\" : null");

                var fields = t.GetFields(BindingFlags.Static | BindingFlags.Public);
                foreach (var info in fields) {
                    // Only public static fields holding an AbsCDef are emitted, keyed by its Code.
                    var cDef = info.GetValue(null) as AbsCDef;
                    if (cDef != null) {
                        // The label comes from ClassificationResources under TypeName_FieldName
                        // and falls back to Alias when missing or empty; e.g. type Color, field
                        // Red with Code "R" and no resource gives , "R" : followed by Red's alias.
                        string resVal = ClassificationResources.ResourceManager.GetString(name + "_" + info.Name);
                        if (string.IsNullOrEmpty(resVal)) {
                            resVal = cDef.Alias;
                        }

                        sb.AppendLine(string.Format(", \"{0}\" : \"{1}\"", cDef.Code, JsonUtil.Escape(resVal)));
                    }
                }

                sb.AppendLine("}");
            });

            string s = sb.ToString();
            return s;
        }

        /// <summary>
        /// The cache key is the file name alone, not dirPath; with no dirPath the file is read
        /// straight from assets. A missing file makes OpenRead throw instead of returning null.
        /// </summary>
        protected virtual async Task<byte[]> LoadAssetData(string fname, string dirPath = null) {
            byte[] cached;
            if (TryGetCached(fname, out cached)) {
                return cached;
            }

            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string target = dirPath == null ? fname : Path.Combine(dirPath, fname);
            var info = new FileInfo(Path.Combine(dir, "assets", target));
            byte[] rt;
            using (var fs = info.OpenRead()) {
                using (var ms = new MemoryStream()) {
                    await fs.CopyToAsync(ms);
                    ms.Flush();
                    rt = ms.ToArray();
                }
            }

            // Same rule as for plugins: an entry stored meanwhile by another request wins, and
            // this read is returned unstored.
            lock (ContentCache) {
                if (ContentCache.ContainsKey(fname)) {
                    return rt;
                }

                ContentCache.Add(fname, rt);
            }

            return rt;
        }

        /// <summary>
        /// The unlocked check returns a built bundle without locking, and the second check inside
        /// the lock stops two threads from both building it. Once set, the bundle is never rebuilt.
        /// </summary>
        protected virtual byte[] LoadCordovaData() {
            if (_data != null) {
                return _data;
            }

            lock (this) {
                if (_data != null) {
                    return _data;
                }

                string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string dirLib = Path.Combine(dir, "assets", "js", "lib", DEFAULT_LIB_VERSION);
                var info = new FileInfo(Path.Combine(dirLib, "cordova.js"));
                using (var ms = new MemoryStream()) {
                    using (var fs = info.OpenRead()) {
                        fs.CopyTo(ms);
                    }

                    // cordova.js is followed by every file of the cordova subfolder, each wrapped
                    // by LoadRelativeLibraries; a missing subfolder adds nothing.
                    byte[] data = LoadRelativeLibraries(Path.Combine(dirLib, "cordova"));
                    ms.Write(data, 0, data.Length);
                    ms.Flush();
                    _data = ms.ToArray();
                }
            }

            return _data;
        }

        /// <summary>
        /// Only the top level of the folder is read, in the order GetFiles returns.
        /// </summary>
        protected virtual byte[] LoadRelativeLibraries(string baseDir) {
            var targetDir = new DirectoryInfo(baseDir);
            if (!targetDir.Exists) {
                return new byte[0];
            }

            var files = targetDir.GetFiles();
            var list = new List<byte[]>(files.Length);
            foreach (var file in files) {
                using (var sr = new StreamReader(file.OpenRead(), Encoding.UTF8)) {
                    // Each file runs in its own function scope, and the leading semicolon ends any
                    // statement the previous part left open.
                    string content = "; (function () {" + sr.ReadToEnd() + "})();";
                    list.Add(Encoding.UTF8.GetBytes(content));
                }
            }

            // Lengths are summed first so that one array of exact size can be filled, copying each
            // part at the running offset.
            int length = 0;
            foreach (var data in list) {
                length += data.Length;
            }

            var rt = new byte[length];
            int pos = 0;
            foreach (var data in list) {
                Array.Copy(data, 0, rt, pos, data.Length);
                pos += data.Length;
            }

            return rt;
        }
    }
}
