/*
 * An abstract base that keeps application settings in a subclass-supplied ApplicationSettingsBase,
 * addressed by string keys. Typed getters read through GetSetting, which falls back to a default
 * on any failure, and setters write straight into Data. The auto-login password is stored
 * encrypted, using a salt that is also kept in Data. The server list is kept as one JSON string,
 * and the ServerEntity and URL properties are views over it. The path helpers lay out cache
 * directories under LocalFilesDirRoot and create them when they are asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Configuration;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using Newtonsoft.Json.Linq;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// BSPFフレームワーク共通のSetting DTOを表現するクラス
    /// </summary>
    public abstract class BspfSettingDto : IBspfSettings, IDisposable
    {
        /// <summary>
        /// Prefixed to the stored salt text whenever AutoLoginSalt turns it into bytes.
        /// </summary>
        public const String APPLICATION_KEY = "Com.Pelvitia.Bspf";
        /// <summary>
        /// Fallback server URL for UrlListBaseOfServer when no list is stored; while it is empty,
        /// that getter yields an empty array.
        /// </summary>
        public const String URL_SERVER_DEFAULT = "";      // ポータル側管理要求ファイル（ezUpdate.ini）の設定値

        #region 抽象プロパティ

        /// <summary>
        /// 設定値の保持用プロパティ
        /// OSごとにその保持方法が異なるため、当プロパティをオーバーライドして実装部の変更を行うこと
        /// </summary>
        abstract public ApplicationSettingsBase Data { get; }

        /// <summary>
        /// Every path helper below builds on this root, so an override moves the databases, archive
        /// cache and storage files together.
        /// </summary>
        public virtual string LocalFilesDirRoot
        {
            get
            {
                // Gives <roaming application data>\pelvitia\mobileportal for the current user.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "pelvitia", "mobileportal");
            }
        }

        #endregion

        // Data経由で設定値を取得
        private T GetSetting<T>(string key, T defval = default(T))
        {
            // The ApplicationSettingsBase indexer throws for a key that is not defined, and the
            // cast below throws when the stored type differs, for example an int asked for as
            // long.
            try
            {
                var value = this.Data[key];
                // A stored null also yields the default.
                return value != null ? (T)value : defval;
            }
            catch
            {
                // A missing key, a type mismatch and an unset value are all reported the same way,
                // as defval.
                return defval;
            }
        }



        // ------------------------------------------------------------
        // 自動ログイン
        // ------------------------------------------------------------
#pragma warning disable 618
        /// <summary>
        /// 自動ログインの設定を取得・設定します
        /// </summary>
        public virtual bool IsAutoLogin
        {
            // False when unset.
            get { return GetSetting<bool>("IsAutoLogin", false); }
            set { this.Data["IsAutoLogin"] = value; }
        }

        /// <summary>
        /// 自動ログインに利用するユーザ名を取得・設定します
        /// </summary>
        public virtual string AutoLoginName
        {
            // The property is AutoLoginName but the stored key is "AutoLoginId"; renaming the key
            // would orphan values already saved.
            get { return GetSetting<string>("AutoLoginId"); }
            set { this.Data["AutoLoginId"] = value; }
        }

        /// <summary>
        /// 自動ログイン時に利用する暗号化ソルトを取得・設定します
        /// </summary>
        public virtual byte[] AutoLoginSalt
        {
            // The first read writes to Data: when no salt is stored, the current tick count
            // becomes the salt and is persisted.
            get
            {
                string val = this.GetSetting<string>("AutoLoginSalt", null);
                if (string.IsNullOrEmpty(val))
                {
                    val = DateTime.Now.Ticks.ToString();
                    this.Data["AutoLoginSalt"] = val;
                }

                // The bytes returned are not what the setter received; a stored "12345" gives
                // UTF-8 of "Com.Pelvitia.Bspf12345". Encryption and decryption both read through
                // this getter, so they agree.
                return Encoding.UTF8.GetBytes(APPLICATION_KEY + val);
            }
            set
            {
                // Stores the bytes decoded as UTF-8 text, without the APPLICATION_KEY prefix that
                // the getter adds back.
                this.Data["AutoLoginSalt"] = Encoding.UTF8.GetString(value);
            }
        }

        /// <summary>
        /// 自動ログイン時に利用するユーザのパスワードを取得・設定します
        /// </summary>
        public virtual string AutoLoginPassword
        {
            get
            {
                try
                {
                    // The stored form is the Base64 ciphertext written by the setter below.
                    var val = this.GetSetting<string>("AutoLoginPassword");
                    if (string.IsNullOrEmpty(val))
                    {
                        return null;
                    }

                    // Decrypts with the current salt, so this only works while the salt matches
                    // the one used when the value was set.
                    return EncryptUtil.DecroptStringFromBase64(val, AutoLoginSalt);
                }
                catch
                {
                    // A wrong salt or corrupt text returns null, the same as no password.
                    return null;
                }
            }
            set
            {
                // Every assignment, null included, replaces the salt with new ticks. This must
                // happen before the encryption on the next branch, which reads the new salt back
                // through the getter; any earlier ciphertext can no longer be decrypted.
                AutoLoginSalt = Encoding.UTF8.GetBytes(DateTime.Now.Ticks.ToString());
                if (string.IsNullOrEmpty(value))
                {
                    // Null or empty clears the stored password.
                    this.Data["AutoLoginPassword"] = null;
                }
                else
                {
                    this.Data["AutoLoginPassword"] = EncryptUtil.EncryptStringToBase64(value, AutoLoginSalt);
                }
            }
        }

        /// <summary>
        /// 自動ログインを停止し、自動ログイン関連のすべての設定内容を初期化 (IVer.3.6.0)
        /// </summary>
        public void ResetAutoLoginSettings()
        {
            // This flag is cleared even in forced mode, before the early return.
            this.IsSettingAutoLoginEnabled = false;
            // In forced auto-login mode the name, password and IsAutoLogin are kept.
            if (IsForceAutoLoginEnabled)
            {
                return; // 強制自動ログインモード時は処理を終了 (IVer.3.6.0)
            }

            this.AutoLoginName = null;
            // Clearing the password also rotates the salt through the setter.
            this.AutoLoginPassword = null;
            this.IsAutoLogin = false;
        }

#pragma warning restore 618


        // ------------------------------------------------------------
        // オフライン
        // ------------------------------------------------------------
        /// <summary>
        /// オフラインモードの設定を取得・設定します
        /// </summary>
        public bool IsOfflineMode
        {
            // Default false when unset; this key is separate from the "OfflineFlag" behind
            // IsOffline.
            get { return GetSetting<bool>("IsOfflineMode", false); }
            set { this.Data["IsOfflineMode"] = value; }
        }

        /// <summary>
        /// PortalAPIへのネットワーク到達確認を行う間隔(秒数)。
        /// 当値に1以上を設定するとサーバヘの疎通確認処理が始まる。
        /// コンテンツ利用中はフレームワークのJavaScript APIからネットワーク到達を確認することが可能となる。
        /// </summary>
        public int IntervalServerConnectionCheckSecond
        {
            // The default is 300 seconds; note that the key has no "Second" suffix.
            get { return GetSetting<int>("IntervalServerConnectionCheck", 300); }
            set { this.Data["IntervalServerConnectionCheck"] = value; }
        }

        /// <summary>
        /// 操作ログの自動収集頻度。「0」以下指定ならIntervalServerConnectionCheckSecondの指定値を使う
        /// </summary>
        public int IntervalOperationLogSecond
        {
            // Returns the stored value as is, with a default of 3600 seconds.
            get { return GetSetting<int>("IntervalOperationLogSecond", 3600); }
            set { this.Data["IntervalOperationLogSecond"] = value; }
        }

        /// <summary>
        /// HTMLAPPのログの自動収集頻度。「0」以下指定ならIntervalServerConnectionCheckSecondの指定値を使う
        /// </summary>
        public int IntervalHtmlAppLogSecond
        {
            // Default 3600 seconds.
            get { return GetSetting<int>("IntervalHtmlAppLogSecond", 3600); }
            set { this.Data["IntervalHtmlAppLogSecond"] = value; }
        }

        /// <summary>
        /// コンテンツ更新検知の自動実行頻度。「0」以下指定ならIntervalServerConnectionCheckSecondの指定値を使う
        /// この値が大きければServerConnectionCheckの頻度に関わらずコンテンツ更新にネットワークを使わない
        /// </summary>
        public int IntervalContentUpdatingCheckSecond
        {
            // Default 3600 seconds.
            get { return GetSetting<int>("IntervalContentUpdatingCheckSecond", 3600); }
            set { this.Data["IntervalContentUpdatingCheckSecond"] = value; }
        }



        // --------------------
        // コンテンツダウンロードの制御
        // --------------------

        /// <summary>
        /// 確認ダイアログを呼ぶ閾値。単位 KB
        /// この値より大きいファイルサイズのコンテンツ更新時、または閾値を超える回数のコンテンツ更新時に確認ダイアログを呼び出す
        /// </summary>
        public Int64 SizeAlertDownloadingKB
        {
            // Default 100000 KB.
            get { return GetSetting<Int64>("SizeAlertDownloadingKB", 100000); }
            set { this.Data["SizeAlertDownloadingKB"] = value; }
        }

        /// <summary>
        /// サイズ制限の動作モード。
        /// 従来版では確認ダイアログの表示方法について指定が可能であったが、Ver1.7以降は制限ダウンロードか確認ダイアログかのいずれか一方の動作を選択できるように変更した。
        /// </summary>
        public Boolean IsDownloadingSizeRestriction
        {
            // Defaults to true when unset.
            get { return GetSetting<Boolean>("IsDownloadingSizeRestriction", true); }
            set { this.Data["IsDownloadingSizeRestriction"] = value; }
        }


        /// <summary>
        /// コンテンツ更新の通知を対象とするネットワーク種別
        /// </summary>
        public String NetworkTypeAlertDownloading
        {
            // Null when unset.
            get { return GetSetting<String>("NetworkTypeAlertDownloading", null); }
            set { this.Data["NetworkTypeAlertDownloading"] = value; }
        }


        /// <summary>
        /// デバイスコードを取得・設定します
        /// </summary>
        public String DeviceCode
        {
            // Null until assigned.
            get { return GetSetting<String>("DeviceCode", null); }
            set { this.Data["DeviceCode"] = value; }
        }
        /// <summary>
        /// キーボード表示制御フラグ
        /// </summary>
        public Boolean IsKeyboardAutoDisplay
        {
            // Default false.
            get { return GetSetting<Boolean>("IsKeyboardAutoDisplay", false); }
            set { this.Data["IsKeyboardAutoDisplay"] = value; }
        }

        /// <summary>
        /// サーバからコンテンツマスタを取得する際の間隔指定 (IVer.3.6.2)
        /// </summary>
        public int IntervalSkipSecondsContentCheckFromServer
        {
            // Default 0.
            get { return GetSetting<int>("IntervalSkipSecondsContentCheckFromServer", 0); }
            set { this.Data["IntervalSkipSecondsContentCheckFromServer"] = value; }
        }

        /// <summary>
        /// 待機時間強制化設定
        /// </summary>
        public int WaitMode
        {
            // Default 0.
            get { return GetSetting<int>("WaitMode", 0); }
            set { this.Data["WaitMode"] = value; }
        }

        /// <summary>
        /// アプリケーションログ退避日数
        /// </summary>
        public int JNLKeepDays
        {
            // Default 0.
            get { return GetSetting<int>("JNLKeepDays", 0); }
            set { this.Data["JNLKeepDays"] = value; }
        }

        /// <summary>
        /// ログレベル
        /// </summary>
        public string LogLevel
        {
            // Default "info".
            get { return GetSetting<string>("LogLevel", "info"); }
            set { this.Data["LogLevel"] = value; }
        }

        /// <summary>
        /// CMSのAPIのバージョン指定 (BSPF-4020-1006)
        /// </summary>
        public string VersionCmsApi
        {
            // Default "v2".
            get { return GetSetting<string>("VersionCmsApi", "v2"); }
            set { this.Data["VersionCmsApi"] = value; }
        }

        /// <summary>
        /// モジュール更新用のベースURL (BSPF-4020-1006)
        /// </summary>
        public string UrlBaseModuleUpdateServer
        {
            // Default used until a value is stored.
            get { return GetSetting<string>("UrlBaseModuleUpdateServer", "https://selfupdate.example/"); }
            set { this.Data["UrlBaseModuleUpdateServer"] = value; }
        }

        /// <summary>
        /// モジュール更新用のモジュールのインストーラが配置されるローカルディレクトリパスを取得 (IVer.3.9.0)
        /// </summary>
        /// <returns></returns>
        public DirectoryInfo GetPathOfSelfUpdateModuleDirectory()
        {
            // Directory.CreateDirectory creates any missing levels and returns the existing
            // directory when it is already there, so each call is idempotent.
            return Directory.CreateDirectory(Path.Combine(LocalFilesDirRoot, "update", "installer"));
        }

        /// <summary>
        /// 強制自動ログイン (IVer.3.6.0)
        /// </summary>
        public bool IsForceAutoLoginEnabled
        {
            // The generic type is inferred as bool from the false default.
            get { return GetSetting("IsForceAutoLoginEnabled", false); }
            set { Data["IsForceAutoLoginEnabled"] = value; }
        }

        /// <summary>
        /// 設定画面等から自動ログイン処理が開始された時の情報保持用 (IVer.3.6.0)
        /// </summary>
        public bool IsSettingAutoLoginEnabled
        {
            get { return GetSetting("IsSettingAutoLoginEnabled", false); }
            set { Data["IsSettingAutoLoginEnabled"] = value; }
        }

        /// <summary>
        /// コンテンツ上で発生するJavaScriptの警告を無視する設定 (IVer.3.7.0)
        /// </summary>
        public bool IsSuppressScriptWarnings
        {
#pragma warning disable 618
            get { return GetSetting<bool>("IsSuppressScriptWarnings", false); }
            set { Data["IsSuppressScriptWarnings"] = value; }
#pragma warning restore 618
        }

        /// <summary>
        /// (IVer.3.10.0) サーバーとの通信に対するタイムアウト発生時間 (BSPF-4010-1026)
        /// </summary>
        public int UpdateServerTimeoutMillis
        {
            // The default of 600000 ms is ten minutes.
            get { return GetSetting<int>("UpdateServerTimeoutMillis", 600000); }
            set { this.Data["UpdateServerTimeoutMillis"] = value; }
        }


        // ------------------------------------------------------------
        // キャッシュファイルの格納先
        // ------------------------------------------------------------
        /// <summary>
        /// メインDBファイルのパスを取得
        /// </summary>
        /// <returns></returns>
        public FileInfo GetPathOfMainDatabase()
        {
            // Only the directory is created here; the FileInfo just describes <root>/db/bspf.db,
            // which may not exist yet.
            var parent = Path.Combine(this.LocalFilesDirRoot, "db");
            Directory.CreateDirectory(parent);
            return new FileInfo(Path.Combine(parent, "bspf.db"));
        }

        /// <summary>
        /// ログ用データベースファイルのパスを取得
        /// </summary>
        /// <returns></returns>
        public FileInfo GetPathOfLoggingDatabase()
        {
            // Shares the db directory with the main database and points at log.db.
            var parent = Path.Combine(this.LocalFilesDirRoot, "db");
            Directory.CreateDirectory(parent);
            return new FileInfo(Path.Combine(parent, "log.db"));
        }

        /// <summary>
        /// アーカイブキャッシュのベースディレクトリを取得
        /// </summary>
        /// <returns></returns>
        public DirectoryInfo GetPathOfArchiveCache()
        {
            // <root>/archive is the parent of the per-user, per-server cache trees.
            return Directory.CreateDirectory(Path.Combine(this.LocalFilesDirRoot, "archive"));
        }

        /// <summary>
        /// アーカイブキャッシュのダウンロード中ディレクトリを取得
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public DirectoryInfo GetPathOfArchiveCacheDownloading(int userId, int serverId)
        {
            // For user 5 and server 1 this gives <root>/archive/5/1/tmp/downloading.
            var parent = GetPathOfArchiveCacheTemporary(userId, serverId);
            return parent.CreateSubdirectory("downloading");
        }

        // テンポラリ パス
        private DirectoryInfo GetPathOfArchiveCacheTemporary(int userId, int serverId)
        {
            var parent = GetPathOfArchiveCache();
            // CreateSubdirectory accepts the multi-segment relative path and creates every level.
            return parent.CreateSubdirectory(Path.Combine(userId.ToString(), serverId.ToString(), "tmp"));
        }

        /// <summary>
        /// アーカイブキャッシュの非保存コンテンツ用ディレクトリ
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public DirectoryInfo GetPathOfArchiveCacheForNotSavedContents(int userId, int serverId)
        {
            var parent = GetPathOfArchiveCacheTemporary(userId, serverId);
            // Resolves to <root>/archive/<userId>/<serverId>/tmp/temporary.
            return parent.CreateSubdirectory("temporary");
        }

        /// <summary>
        /// アーカイブキャッシュのオンラインのみコンテンツ用ディレクトリ (IVer.3.7.0)
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public DirectoryInfo GetPathOfArchiveCacheForOnlineOnlyContents(int userId, int serverId)
        {
            var parent = GetPathOfArchiveCacheTemporary(userId, serverId);
            // Resolves to <root>/archive/<userId>/<serverId>/tmp/online_only.
            return parent.CreateSubdirectory("online_only");
        }

        /// <summary>
        /// アーカイブキャッシュの保存中ディレクトリを取得
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public DirectoryInfo GetPathOfArchiveCacheSaved(int userId, int serverId)
        {
            var parent = GetPathOfArchiveCache();
            // Saved contents sit beside tmp rather than under it, at
            // <root>/archive/<userId>/<serverId>/saved/default.
            return parent.CreateSubdirectory(Path.Combine(userId.ToString(), serverId.ToString(), "saved", "default"));
        }

        /// <summary>
        /// アーカイブキャッシュのテンポラリディレクトリを取得
        /// </summary>
        /// <returns></returns>
        public DirectoryInfo GetPathOfTemporaryDirectory()
        {
            // This is <root>/tmp, separate from the per-user tmp directories under archive.
            return Directory.CreateDirectory(Path.Combine(LocalFilesDirRoot, "tmp"));
        }


        // ------------------------------------------------------------
        // BSPFフレームワークの基本APIを必要に応じて参照する
        // Portal Web Serverの場所
        // ------------------------------------------------------------
        /// <summary>
        /// Portal Web ServerのベースURLの一覧を取得。
        /// 先頭から順にみて最初のselected=trueが採用される。
        /// Ver.3.9.0より複数指定で拡張
        /// </summary>
        /// <returns>なにもなければ空の配列を返します</returns>
        public virtual JArray UrlListBaseOfServer
        {
            // Reads Data directly rather than through GetSetting, so exceptions from the indexer
            // or the string cast reach the caller.
            get
            {
                // 設定から取得
                JArray result;
                if (string.IsNullOrEmpty((string)this.Data["UrlBaseOfServer"]))
                {
#pragma warning disable CS0162
                    // Ini設定なければ何も返さない
                    if (string.IsNullOrEmpty(URL_SERVER_DEFAULT))
                    {
                        // With the constant empty, an empty array is returned and nothing is
                        // stored.
                        return new JArray();
                    }

                    // ポータルサーバーのジェイソン文字列をセットして返却
                    var server = new JObject();
                    // Otherwise a one-entry list is seeded with id 1, marked selected, and
                    // persisted so that later reads take the parsing branch.
                    server.Add("id", 1);
                    server.Add("url", JsonUtil.CreateStringValue(URL_SERVER_DEFAULT));
                    server.Add("selected", true);

                    result = new JArray();
                    result.Add(server);

                    Data["UrlBaseOfServer"] = JsonUtil.Stringify(result);

                    return result;
#pragma warning restore CS0162
                }
                else
                {
                    // The text is parsed anew on each read, so changing the returned array has no
                    // effect until it is assigned back; JArray.Parse throws on malformed or
                    // non-array JSON.
                    result = JArray.Parse(Data["UrlBaseOfServer"].ToString());
                }

                return result;
            }
            set
            {
                if (value == null)
                {
                    // Storing "[]" rather than null keeps later reads out of the fallback branch
                    // and yields an empty array.
                    Data["UrlBaseOfServer"] = "[]";
                    return;
                }

                Data["UrlBaseOfServer"] = JsonUtil.Stringify(value);
            }
        }

        /// <summary>
        /// Portal Web ServerのベースURLを取得。
        /// 先頭から順にみて最初のselected=trueが採用される。
        /// Ver.3.9.0より複数指定で拡張
        /// </summary>
        /// <returns>なにもなければ null</returns>
        public String UrlBaseOfServer
        {
            get
            {
                // Returns the url of the first entry whose selected is true. For
                // [{selected:false,url:A},{selected:true,url:B},{selected:true,url:C}] the result
                // is B.
                var jArr = this.UrlListBaseOfServer;
                if (jArr.Count <= 0) return null;

                foreach (var tkn in jArr)
                {
                    var j = tkn.OptObject();
                    // Entries without a selected value are treated as false and skipped.
                    if (j.OptBool("selected", false))
                    {
                        return j.OptString("url", null);
                    }
                }

                // Null when no entry is selected.
                return null;
            }
        }

        /// <summary>
        /// 設定情報をサーバー情報としてListで返す。 (BSPF-4010-1018対応 IVer3.10.0)
        /// </summary>
        public IList<ServerEntity> UrlListBaseOfServerObjectList
        {
            get
            {
                var jArr = this.UrlListBaseOfServer;
                // The empty case returns a List, while the non-empty case returns an
                // ObservableCollection, so callers should rely only on IList.
                if (jArr.Count <= 0) return new List<ServerEntity>(0);

                var l = new System.Collections.ObjectModel.ObservableCollection<ServerEntity>(); ;
                foreach (var tkn in jArr)
                {
                    var j = tkn.OptObject();
                    // Order follows the stored array; missing fields become id 0, url null and
                    // selected false.
                    l.Add(ServerEntity.Parse(j));
                }

                return l;
            }
            set
            {
                var sList = value;
                // Unlike the UrlListBaseOfServer setter, null leaves the stored list untouched.
                if (sList == null)
                {
                    return;
                }

                var jArr = new JArray();
                foreach (var s in sList) jArr.Add(s.ToJsonObject());
                // Goes through the JSON list setter, so both views stay backed by the same
                // "UrlBaseOfServer" text.
                UrlListBaseOfServer = jArr;
            }
        }

        /// <summary>
        /// Http Filesystem Serverのポート番号
        /// </summary>
        public int PortOfHttpFilesystem
        {
            get
            {
                if (Data["PortOfHttpFilesystem"] == null)
                {
                    // 30080 is used when nothing is stored.
                    return 30080;
                }

                // Unboxes directly, so the stored value must be an int.
                return (int)Data["PortOfHttpFilesystem"];
            }
            set
            {
                Data["PortOfHttpFilesystem"] = value;
            }
        }



        /// <summary>
        /// タグ付けの設定値
        /// 0 タグを外す
        /// 1 ブランドコード+商品名コード
        /// 2 ブランドコード+部品名コード
        /// </summary>
        public String TagSetting
        {
            // Returns the stored object's ToString, or null when unset.
            get { return Data["TagSetting"] == null ? null : Data["TagSetting"].ToString(); }
            set { Data["TagSetting"] = value; }
        }

        /// <summary>
        /// オフラインフラグ
        /// 0 オンライン
        /// 1 オフライン
        /// </summary>
        public bool IsOffline
        {
            // Stored as the int 1 or 0; any nonzero value reads as offline.
            get { return Data["OfflineFlag"] == null ? false : ((int)Data["OfflineFlag"] != 0); }
            set { Data["OfflineFlag"] = value ? 1 : 0; }
        }

        /// <summary>
        /// コンテンツ容量に上限があるかどうか
        /// </summary>
        private Boolean isUpperLimitValue = false;
        /// <summary>
        /// コンテンツ容量に上限があるかどうかを指定します
        /// </summary>
        public Boolean IsUpperLimit
        {
            get
            {
                return this.isUpperLimitValue;
            }
            set
            {
                this.isUpperLimitValue = value;
            }
        }

        /// <summary>
        /// ローカルストレージブリッジ（暗号化）B2B版対応
        /// ローカルに暗号化ストレージファイルを配置するパスを取得
        /// </summary>
        /// <returns></returns>
        public DirectoryInfo GetPathOfEncryptedLocalStorageCache()
        {
            // Resolves to <root>/encLocalStorage.
            return Directory.CreateDirectory(Path.Combine(LocalFilesDirRoot, "encLocalStorage"));
        }

        /// <summary>
        /// ローカルに配置する暗号化LocalStorageストレージのファイル情報を取得
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public FileInfo GetFileOfEncryptedLocalStorage(Content content)
        {
            // The directory is created outside the try, so failures here propagate; only failures
            // in building the name or path below turn into null.
            var parent = GetPathOfEncryptedLocalStorageCache();
            try
            {
                return new FileInfo(Path.Combine(parent.FullName, GetEncryptedLocalStorageFileName(content)));
            }
            catch { }

            // Reached when content is null, which makes the name builder throw, or when the path
            // is invalid.
            return null;
        }

        /// <summary>
        /// ローカルストレージブリッジ（暗号化）B2B版対応
        /// 共通LocalStorageのファイルを取得（IVer.3.7.0）
        /// </summary>
        public FileInfo FileOfCommonLocalStorage
        {
            get
            {
                // Resolves to <root>/webstorage/common.db; the directory is created on every read.
                var parent = Path.Combine(LocalFilesDirRoot, "webstorage");
                Directory.CreateDirectory(parent);
                return new FileInfo(Path.Combine(parent, "common.db"));
            }
        }

        /// <summary>
        /// サーバ毎に一つ用意される共通アセットの格納ディレクトリ (BSPF-4010-1017対応 IVer.3.10.0)
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public DirectoryInfo GetPathOfServerCommonResourceDirectory(int serverId)
        {
            var archiveDir = this.GetPathOfArchiveCache();
            // For server 2 this gives <root>/archive/commonassets/2.
            return Directory.CreateDirectory(Path.Combine(archiveDir.FullName, "commonassets", serverId.ToString()));
        }

        /// <summary>
        /// ローカルストレージブリッジ（暗号化）B2B版対応
        /// 暗号化LocalStorageファイル名を取得
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public String GetEncryptedLocalStorageFileName(Content content)
        {
            // For uuid "abc" and user 7 the name is "abc___7.db", so each user gets a separate
            // file per content; a null content throws.
            return content.ContentUuid + "___" + content.UserId + ".db";
        }

        /// <summary>
        /// パブリックメソッドである、このクラスのオブジェクト解放処理を行います
        /// </summary>
        public void Dispose()
        {
        }


        /// <summary>
        /// Mirrors one element of the stored server list; Parse and ToJsonObject use the same three
        /// keys, so a round trip keeps id, url and selected and drops any other keys.
        /// </summary>
        public class ServerEntity
        {
            public int Id { get; set; }

            public bool Selected { get; set; }

            public string Url { get; set; }

            /// <summary>
            /// Jsonオブジェクトから取得
            /// </summary>
            /// <param name="j"></param>
            /// <returns></returns>
            internal static ServerEntity Parse(JObject j)
            {
                // Missing keys fall back to id 0, url null and selected false.
                return new ServerEntity()
                {
                    Id = j.OptInt("id", 0),
                    Url = j.OptString("url", null),
                    Selected = j.OptBool("selected", false)
                };
            }

            /// <summary>
            /// ジェイソンオブジェクトに変換して取得
            /// </summary>
            /// <returns></returns>
            internal JToken ToJsonObject()
            {
                // Writes the same keys that Parse reads.
                var server = new JObject();
                server.Add("id", Id);
                server.Add("url", Url);
                server.Add("selected", Selected);

                return server;
            }

            public Server ToServer()
            {
                // Only Url is carried over, as Origin, with LoginRequiredFlag 0; Id and Selected
                // are not copied.
                return new Server() { Origin = Url, LoginRequiredFlag = 0 };
            }
        }


    }
}
