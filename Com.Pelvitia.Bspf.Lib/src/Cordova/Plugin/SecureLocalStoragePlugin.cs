/*
 * Backs the "SecureLocalStorage" command with a per-content SQLite file whose row bodies are
 * stored encrypted. openDatabase must succeed before executeSql. It resolves the calling content
 * from its URI through the "context_main" context, opens the connection in myDb and registers this
 * plugin on the browser. executeSql encrypts the bound value on writes and decrypts the body of
 * each returned row. It reports through completeQuery/failQuery scripts run in the web view. Both
 * methods hold the static LOCK_FOR_OPEN_DATABASE, and every cipher call is further serialized by
 * SecureLocalStorageLock.lockAES. setpwd, clearpwd and clear only check their argument count and
 * reply OK.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

using SQLite;
using log4net;
using Newtonsoft.Json;

using Com.Pelvitia.Cordova.Lib;
using JsonUtil = Com.Pelvitia.Cordova.Lib.Util.JsonUtil;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;


namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    public class SecureLocalStoragePlugin : AbsBspfPlugin {
        /// <summary>
        /// Static, so every instance of the plugin shares one logger.
        /// </summary>
        protected static ILog Logger = LogManager.GetLogger(typeof(SecureLocalStoragePlugin));

        /// <summary>
        /// Static, so opening and querying are serialized across all plugin instances, not just
        /// within one.
        /// </summary>
        private static object LOCK_FOR_OPEN_DATABASE = new object();

        private const string PLUGIN_NAME = "SecureLocalStorage";
        /// <summary>
        /// The four DDL prefixes are lowercase because isDDL lowercases the query before comparing.
        /// </summary>
        private const string ALTER = "alter";
        private const string CREATE = "create";
        private const string DROP = "drop";
        private const string TRUNCATE = "truncate";

        /**
	     * KEY
	     */
        private const string SALT = "SecureLocalStorage";

        /**
	     * SecureLocalStorage Instance
	     */
        SQLiteConnection myDb = null;
        /// <summary>
        /// On the first open it is set to the cache path. It is then replaced by the content's own
        /// storage file once the content is resolved, so the cache path survives only if
        /// openDatabase stops early.
        /// </summary>
        private string dbNamePath = null;

        public override string CommandName {
            get { return PLUGIN_NAME; }
        }

        /// <summary>
        /// Expects exactly five strings: [0] is the calling content's URI and [4] the callback id;
        /// the others are not read. Each lookup step that fails logs a warning and dispatches ERROR
        /// to that callback. A wrong argument count dispatches with an empty callback id, since
        /// none is known yet.
        /// </summary>
        public void openDatabase(string args) {
            lock(LOCK_FOR_OPEN_DATABASE) {
                List<string> paramSeries = JsonUtil.Deserialize<List<string>>(args);
                if(paramSeries == null || paramSeries.Count != 5) {
                    Logger.Warn("openDatabase - invalid parameters.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, "");
                    return;
                }

                string selfUriScheme = paramSeries[0];

                string callbackId = paramSeries[4];

                // Any previous connection is closed first, so at most one database is held open
                // per plugin instance.
                if(myDb != null) {
                    this.CloseSecureLocalStorage();
                }

                if(dbNamePath == null) {
                    dbNamePath = Context.Settings.GetPathOfEncryptedLocalStorageCache().FullName;
                }

                IBspfContext context = null;
                // Linear search over all contexts; the first one titled "context_main" is used to
                // find the content file system.
                foreach(var c in Context.Service.ContextManager.List()) {
                    if(c.Title == "context_main") {
                        context = c;
                        break;
                    }
                }
                if(context == null) {
                    Logger.Warn("openDatabase - contextMain is null.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, callbackId);
                    return;
                }
                var fs = context.ContentFileSystemManager.GetAvailableFileSystemCacheByUrl(new Uri(selfUriScheme));
                if(fs == null) {
                    Logger.Warn("openDatabase - file system is null.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, callbackId);
                    return;
                }
                Content content = fs.Content;
                if(content == null) {
                    Logger.Warn("openDatabase - content is null.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, callbackId);
                    return;
                }

                // Only checked for null: content without an assignment is refused, but the
                // assignment itself is not used further.
                ContentAssign ca = Context.PersistenceManager.ContentAssignManager.getByContent(content);
                if(ca == null) {
                    Logger.Warn("openDatabase - content assign is null.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, callbackId);
                    return;
                }

                // Built only for the debug log below.
                var appId = content.ContentUuid + "___" + content.UserId;
                dbNamePath = Context.Settings.GetFileOfEncryptedLocalStorage(content).FullName;

                Logger.Debug("Appid: " + appId + ", Storage: " + dbNamePath);

                myDb = new SQLiteConnection(dbNamePath, false);

                //
                // success
                //
                Context.WebViewManager.Browser.SlsPlugin = this;
                Pelvitia.Cordova.Lib.PluginResult prx = new Pelvitia.Cordova.Lib.PluginResult(
                    Pelvitia.Cordova.Lib.PluginResult.Status.OK, "OK");
                DispatchCommandResult(prx, callbackId);

                Logger.Info("openDatabase succeeded.");
            }
        }

        /// <summary>
        /// Expects four strings: the SQL, a JSON array of bound values, the JS callback name and
        /// the callback id. Except for argument errors, results go back through completeQuery or
        /// failQuery scripts, not DispatchCommandResult. If openDatabase has not succeeded, myDb is
        /// null and the resulting exception is reported via failQuery.
        /// </summary>
        public void executeSql(string args) {
            lock(LOCK_FOR_OPEN_DATABASE) {
                //
                // preparation
                //
                List<string> paramSeries = JsonUtil.Deserialize<List<string>>(args);
                if(paramSeries == null || paramSeries.Count != 4) {
                    Logger.Warn("executeSql - invalid parameters.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, "");
                    return;
                }

                string query = paramSeries[0];
                string[] paramValues = JsonUtil.Deserialize<string[]>(paramSeries[1]);
                string callback = paramSeries[2];
                string callbackId = paramSeries[3];

                // A second element that is not a JSON string array, or is JSON null, is rejected
                // here, before anything touches the database.
                if(paramValues == null) {
                    Logger.Warn("executeSql - parameters are null.");
                    Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                        Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                    DispatchCommandResult(pr, callbackId);
                    return;
                }

                //
                // body processing
                //
                try {
                    // DDL runs without parameters, and completeQuery receives an empty string
                    // instead of rows.
                    if(isDDL(query)) {
                        myDb.Execute(query);
                        string js = "cordova.require('SecureLocalStorage').completeQuery('" + EscapeForScript(callback) + "', '');";

                        Context.WebViewManager.Browser.ExecScript(js);

                    } else {
                        // Prefix checks are case-sensitive and need the keyword at position 0. For
                        // "REPLACE ..." the value at index 1 is encrypted, and for "UPDATE
                        // ..."/"INSERT ..." the value at index 0, so callers must bind the stored
                        // body in that slot. A lowercase "insert" is stored unencrypted. Too few
                        // bound values throw and end in failQuery.
                        if(query.IndexOf("REPLACE") == 0) {
                            lock(SecureLocalStorageLock.lockAES) {
                                paramValues[1] = Encrypt(paramValues[1], SALT);
                            }
                        } else if(query.IndexOf("UPDATE") == 0 || query.IndexOf("INSERT") == 0) {
                            lock(SecureLocalStorageLock.lockAES) {
                                paramValues[0] = Encrypt(paramValues[0], SALT);
                            }
                        }

                        // Rows are mapped by column name onto SecureLocalStorageEntity. A
                        // statement returning no rows yields an empty list, which is serialized as
                        // [].
                        var resultRecords = myDb.Query<SecureLocalStorageEntity>(query, paramValues);

                        // Every returned body is decrypted in place before serialization, so the
                        // script only ever sees plaintext.
                        for(int i = 0; i < resultRecords.Count; i++) {
                            lock(SecureLocalStorageLock.lockAES) {
                                resultRecords[i].body = Decrypt(resultRecords[i].body, SALT);
                            }
                        }

                        // The JSON text is spliced directly into the script as a JS literal
                        // argument; only the callback name goes through EscapeForScript.
                        string json = JsonUtil.Serialize(resultRecords);
                        string js = "cordova.require('SecureLocalStorage').completeQuery('" + EscapeForScript(callback) + "', " + json + ");";
                        Context.WebViewManager.Browser.ExecScript(js);

                        Logger.Info("executeSql succeeded.");
                    }
                } catch(System.Exception error) {
                    Logger.Debug("Storage.executeSql(): Error=" + error.Message);
                    // failQuery takes the message first and the callback second, the reverse of
                    // completeQuery's argument order.
                    string js = "cordova.require('SecureLocalStorage').failQuery('" + EscapeForScript(error.Message) + "', '" + EscapeForScript(callback) + "');";
                    Context.WebViewManager.Browser.ExecScript(js);

                    Logger.Error("executeSql failed.", error);
                }
            }
        }

        /// <summary>
        /// Makes text safe inside a single-quoted JS string literal. Backslashes are doubled first
        /// so the backslashes added by the later replacements are not doubled again; for example,
        /// a'b becomes a\'b. Null becomes an empty string.
        /// </summary>
        private static string EscapeForScript(string text) {
            if(text == null) {
                return string.Empty;
            }
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Requires exactly three strings and reads only the third as the callback id. It replies
        /// OK without touching myDb or the cipher key.
        /// </summary>
        public void setpwd(string args) {
            List<string> paramSeries = JsonUtil.Deserialize<List<string>>(args);
            if(paramSeries == null || paramSeries.Count != 3) {
                Logger.Warn("setpwd - invalid parameters.");
                Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                    Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                DispatchCommandResult(pr, "");
                return;
            }

            string callbackId = paramSeries[2];

            Pelvitia.Cordova.Lib.PluginResult ret = new Pelvitia.Cordova.Lib.PluginResult(
                Pelvitia.Cordova.Lib.PluginResult.Status.OK, "OK");
            DispatchCommandResult(ret, callbackId);

            Logger.Info("setpwd succeeded.");
        }

        /// <summary>
        /// Requires a single string, the callback id, and only acknowledges with OK.
        /// </summary>
        public void clearpwd(string args) {
            List<string> paramSeries = JsonUtil.Deserialize<List<string>>(args);
            if(paramSeries == null || paramSeries.Count != 1) {
                Logger.Warn("clearpwd - invalid parameters.");
                Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                    Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                DispatchCommandResult(pr, "");
                return;
            }

            string callbackId = paramSeries[0];

            Pelvitia.Cordova.Lib.PluginResult ret = new Pelvitia.Cordova.Lib.PluginResult(
                Pelvitia.Cordova.Lib.PluginResult.Status.OK, "OK");
            DispatchCommandResult(ret, callbackId);

            Logger.Info("clearpwd succeeded.");
        }

        /// <summary>
        /// Same shape as clearpwd: one callback id, acknowledged with OK; the database is not
        /// modified.
        /// </summary>
        public void clear(string args) {
            List<string> paramSeries = JsonUtil.Deserialize<List<string>>(args);
            if(paramSeries == null || paramSeries.Count != 1) {
                Logger.Warn("clear - invalid parameters.");
                Pelvitia.Cordova.Lib.PluginResult pr = new Pelvitia.Cordova.Lib.PluginResult(
                    Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, "ERROR");
                DispatchCommandResult(pr, "");
                return;
            }

            string callbackId = paramSeries[0];

            Pelvitia.Cordova.Lib.PluginResult ret = new Pelvitia.Cordova.Lib.PluginResult(
                Pelvitia.Cordova.Lib.PluginResult.Status.OK, "OK");

            DispatchCommandResult(ret, callbackId);
            Logger.Info("clear succeeded.");
        }

        /// <summary>
        /// Case-insensitive prefix test with no trimming. "CREATE TABLE t" is DDL, but " create
        /// table t" with a leading space is not and goes down the query path.
        /// </summary>
        public bool isDDL(string query) {
            string compare = query.ToLower();

            if(compare.StartsWith(DROP) || compare.StartsWith(CREATE) || compare.StartsWith(ALTER) || compare.StartsWith(TRUNCATE)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The salt string's UTF-8 bytes are handed to EncryptUtil, and the result is a Base64
        /// string suitable for a text column.
        /// </summary>
        public static string Encrypt(string data, string salt) {
            return EncryptUtil.EncryptStringToBase64(data, Encoding.UTF8.GetBytes(salt));
        }

        /// <summary>
        /// Inverse of Encrypt. It takes the same salt string, converted to bytes the same way.
        /// </summary>
        public static string Decrypt(string data, string salt) {
            return EncryptUtil.DecroptStringFromBase64(data, Encoding.UTF8.GetBytes(salt));
        }

        /// <summary>
        /// Safe to call repeatedly. After it runs, myDb is null, so executeSql fails until
        /// openDatabase succeeds again.
        /// </summary>
        public void CloseSecureLocalStorage() {
            if(myDb != null) {
                myDb.Close();
                myDb = null;
            }
        }
    }

    /// <summary>
    /// Row shape for executeSql results. The column names seq, id and body must match what the SQL
    /// selects, and body is the encrypted/decrypted payload.
    /// </summary>
    public class SecureLocalStorageEntity {
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public string seq { get; set; }

        /**
         * PROPERTY file_id
         */
        [SQLite.Indexed]
        [SQLite.Unique]
        public string id { get; set; }

        /**
         * PROPERTY file_blob
         */
        public string body { get; set; }
    }

    /// <summary>
    /// Static lock around every Encrypt/Decrypt call. executeSql takes it inside
    /// LOCK_FOR_OPEN_DATABASE, always in that order.
    /// </summary>
    public class SecureLocalStorageLock {
        public static object lockAES = new object();
    }
}
