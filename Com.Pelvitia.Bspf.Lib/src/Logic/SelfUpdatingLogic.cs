/*
 * Checks an update server for newer modules of the running application, downloads them into a save
 * directory and reports the outcome back to the server. The constructor sets up one UpdateIF with
 * the server URL, timeout, system proxy and package name, and both CheckNewerVersionAvailable and
 * ExecuteUpdate ask it for the module list keyed by the current version number. ExecuteUpdate
 * downloads each listed module through a callback that writes a static response field and signals
 * a static event shared by all instances. It then verifies each file by MD5 against the list's
 * checksum and reports the result under the first entry's version. CreateArgument builds a quoted
 * argument string from the first list entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Mpdlr.Common;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    /// <summary>
    /// モバイル資産管理連携SDK 自動アップデート連携ロジック
    /// </summary>
    public class SelfUpdatingLogic : AbsBspfLogic
    {
        /// <summary>
        /// ログ出力
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SelfUpdatingLogic));

        /// <summary>
        /// 自動アップデートパッケージ名
        /// </summary>
        private const string PACKAGE_NAME = "com.pelvitia.bspf.mp.windows";

        /// <summary>
        /// 自動アップデートを行うモジュールの保存場所
        /// </summary>
        public string SavePath;

        /// <summary>
        /// 自動アップデートサーバのURL
        /// </summary>
        public string ServerUrl;

        /// <summary>
        /// 自動アップデートIF
        /// </summary>
        private readonly UpdateIF updateIF;

        /// <summary>
        /// 現在のバージョン（数値）
        /// </summary>
        public long CurrentVersionLong
        {
            get
            {
                // This value is passed to GetUpdateModuleList in both the check path and the
                // update path.
                return SystemUtil.VersionAsLong;
            }
        }

        /// <summary>
        /// ダウンロードタイムアウト（ミリ秒）
        /// </summary>
        public int TimeoutMillis = 30000;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="c">contextオブジェクト</param>
        /// <param name="serverURL">自動アップデートサーバのURL。規定値なら省略可能</param>
        /// <param name="timeout">ダウンロードタイムアウト（ミリ秒）。規定値なら省略可能</param>
        /// <param name="savePath">自動アップデートを行うモジュールの保存場所。規定値なら省略可能</param>
        public SelfUpdatingLogic(IBspfContext c
            , string serverURL = "https://selfupdate.example/dmslfup/update/index.act"
            , string savePath = ""
            , int timeout = 30000
            ) : base(c)
        {
            this.ServerUrl = serverURL;
            // A null or empty savePath falls back to the directory from the context settings.
            // GetModuleDestPath still handles an empty SavePath by resolving against the current
            // directory.
            this.SavePath = string.IsNullOrEmpty(savePath) ? c.Settings.GetPathOfSelfUpdateModuleDirectory().FullName : savePath;
            this.TimeoutMillis = timeout;

            // The system-configured proxy is used for every update server call made through
            // updateIF.
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            this.updateIF = new UpdateIF();
            // The serverURL parameter is passed here, not the ServerUrl field. ServerUrl is
            // otherwise used only in log text, while per-module URLs are applied with SetServerURL
            // during downloads.
            this.updateIF.Initialize(serverURL, timeout, proxy, PACKAGE_NAME);
        }

        /// <summary>
        /// サーバから自動アップデートモジュール リストを取得し、更新可能バージョンがあるか確認する
        /// </summary>
        /// <returns>更新可能バージョン</returns>
        public async Task<IList<UpdateModuleListResponse>> CheckNewerVersionAvailable()
        {
            // Runs the blocking server request on a thread-pool thread. A failed request yields an
            // empty list rather than an exception, so callers can treat Count == 0 as no update.
            return await Task.Run(() => this.GetUpdatableModuleList());
        }
        /// <summary>
        /// Accepts a list from CheckNewerVersionAvailable so the list is not fetched twice. With
        /// null or an empty list it fetches the list itself and returns ERROR_UNEXPECTED if that
        /// request fails.
        /// </summary>
        public UpdateIF.UpdateStatus ExecuteUpdate(IList<UpdateModuleListResponse> list = null)
        {
            long currentVersionLong = this.CurrentVersionLong;
            if (list == null || list.Count <= 0)
            {
                //サーバから自動アップデートモジュール リストを取得する
                BzResponse moduleListRes = this.updateIF.GetUpdateModuleList(currentVersionLong);
                if (moduleListRes.IsSuccess())
                {
                    Logger.Info("GetUpdateModuleList OK");
                    // ResultData is cast directly to List, so any other runtime type throws
                    // InvalidCastException.
                    list = (List<UpdateModuleListResponse>)moduleListRes.ResultData;
                }
                else
                {
                    Logger.Error("GetUpdateModuleList ERROR");
                    return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                }
            }
            //バージョンアップ処理
            var result = DownloadModuleAsync(list);

            //モバイル資産管理サーバへ「バージョンアップ（自動）」結果を送信する
            if (list.Count > 0)
            {
                // The result is reported under the first entry's UpdateVersionNo, not the running
                // version. If the fetched list is empty, nothing is downloaded, SUCCESS is
                // returned and no report is sent.
                currentVersionLong = list[0].UpdateVersionNo;
                SendResult(currentVersionLong, result);
            }
            return result;
        }

        /// <summary>
        /// モバイル資産管理サーバへ「バージョンアップ（自動）」結果を送信する
        /// </summary>
        /// <param name="versionNo">バージョンNO（バージョンチェックで取得した更新可能バージョン）</param>
        /// <param name="result">モジュールダウンロードの成否判定結果</param>
        private void SendResult(long versionNo, UpdateIF.UpdateStatus result)
        {
            // The reply is only logged, so a failed report does not change what ExecuteUpdate
            // returns.
            BzResponse moduleListRes = this.updateIF.PutUpdResult(versionNo, result, string.Empty);
            if (moduleListRes.IsSuccess())
            {
                Logger.Info("PutUpdResult OK");
            }
            else
            {
                Logger.Error("PutUpdResult ERROR");
            }
        }

        /// <summary>
        /// DownloadCompleted, a static callback, sets this event after storing the reply in
        /// aysncResponse, and DownloadModuleAsync waits on it. The event is created signaled, so it
        /// must be Reset before each wait or the wait would return at once.
        /// </summary>
        private static readonly System.Threading.ManualResetEvent manualResetEvent = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// Marked volatile so that a reply written on the callback's thread is seen by the waiting
        /// thread. It is cleared to null before each download, so a missing callback reads as a
        /// timeout.
        /// </summary>
        private static volatile BzResponse aysncResponse = null;

        /// <summary>
        /// Stops at the first module that fails and leaves earlier modules saved. Files already
        /// present with a matching checksum are skipped, so a rerun continues from where the last
        /// run stopped.
        /// </summary>
        private UpdateIF.UpdateStatus DownloadModuleAsync(IList<UpdateModuleListResponse> moduleList)
        {

            // 保存ディレクトリを確認
            if (!Directory.Exists(this.SavePath))
            {
                Directory.CreateDirectory(this.SavePath);
            }

            foreach (UpdateModuleListResponse module in moduleList)
            {

                string serverUrl = module.UpdateServerUrl;
                // Trims the per-module URL to the part before the endpoint path and keeps the
                // trailing slash: a URL ending in /app/update/index.act ends in /app/ afterwards.
                // Because the test is 0 < len, a URL with no match (-1), or with the path at index
                // 0, is used unchanged.
                int len = serverUrl.IndexOf("/update/index.act");
                if (0 < len)
                {
                    serverUrl = serverUrl.Substring(0, len + 1);
                }
                this.updateIF.SetServerURL(serverUrl);

                // A null path means the server-supplied file name resolves outside SavePath, and
                // the whole update stops rather than skipping just that module.
                string destPath = GetModuleDestPath(module.FileName);
                if (destPath == null)
                {
                    Logger.ErrorFormat("保存先ディレクトリ外のファイル名のため、ダウンロードできません：{0}", module.FileName);
                    return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                }
                // 保存しようとしているモジュールが既に存在し、ハッシュチェックにパスすればダウンロードをスキップする
                if (File.Exists(destPath) && module.CheckSum.ToLower() == GetMD5HashString(destPath))
                {
                    Logger.DebugFormat("ダウンロード済みのため、スキップ：{0}", module.FileName);
                    continue;
                }
                aysncResponse= null;
                // A true result only means the download was started. The outcome arrives later
                // through DownloadCompleted.
                bool isSuccess = this.updateIF.GetModule(module.FilePath,destPath
                        , DownloadCompleted
                        , DownloadProgress);
                if (!isSuccess)
                {
                    Logger.ErrorFormat("ファイルをダウンロードできませんでした：{0}", module.FileName);
                    return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                }
                else
                {
                    manualResetEvent.Reset();
                    // Waits one second longer than the download timeout, which gives a client-side
                    // timeout reply a margin to arrive. If the wait simply expires, the response
                    // stays null and is logged as a timeout.
                    manualResetEvent.WaitOne(TimeoutMillis + 1000);
                    BzResponse response = aysncResponse;
                    // A reply with Downloaded false fails the update just as an error reply does.
                    if (response == null || response.IsError() || !response.Downloaded)
                    {
                        if (response == null || response.ClientSideError == BzResponse.ClientError.TIMEOUT)
                        {
                            // TimeoutMillis / 1000 is integer division, so 30000 logs as 30 and
                            // 1500 logs as 1.
                            Logger.ErrorFormat("ファイルダウンロード時にタイムアウトエラーが発生しました：{0} タイムアウト時間：{1}秒"
                                , module.FileName, (TimeoutMillis / 1000));
                        }
                        else
                        {
                            Logger.ErrorFormat("ファイルをダウンロードできませんでした：{0}", module.FileName);
                        }
                        return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                    }
                    // モジュールファイルをハッシュチェック
                    if (!CheckHash(module, destPath))
                    {
                        // CheckHash has already deleted the mismatched file at this point.
                        return UpdateIF.UpdateStatus.ERROR_CHECK_SUM;
                    }
                    Logger.InfoFormat("ファイルのダウンロード完了：{0}", module.FileName);
                }
            }
            return UpdateIF.UpdateStatus.SUCCESS;
        }
        /// <summary>
        /// UpdateIF calls this when a download ends. The reply is stored before the event is
        /// signaled, so the waiting thread reads it after waking.
        /// </summary>
        private static void DownloadCompleted(BzResponse response)
        {
            Logger.Info("DownloadCompleted");
            aysncResponse = response;
            manualResetEvent.Set();
        }
        /// <summary>
        /// Only logs. canceled is never set here, so progress reports never cancel a download.
        /// </summary>
        private static void DownloadProgress(long totalSize, long currentSize, ref bool canceled)
        {
            Logger.Debug("DownloadProgress");
        }
        /// <summary>
        /// Blocking variant that receives the reply directly from GetModule. When the hash check
        /// fails on a reply with HTTP 206 (partial content), it downloads once more, which is
        /// possible because CheckHash has deleted the file. Any other mismatch, or a second
        /// mismatch, returns ERROR_CHECK_SUM.
        /// </summary>
        private UpdateIF.UpdateStatus DownloadModule(List<UpdateModuleListResponse> moduleList)
        {
            // 保存ディレクトリを確認
            if (!Directory.Exists(this.SavePath))
            {
                Directory.CreateDirectory(this.SavePath);
            }
            foreach (UpdateModuleListResponse module in moduleList)
            {
                string serverUrl = module.UpdateServerUrl;
                int len = serverUrl.IndexOf("/update/index.act");
                if (0 < len)
                {
                    serverUrl = serverUrl.Substring(0, len + 1);
                }
                this.updateIF.SetServerURL(serverUrl);

                string destPath = GetModuleDestPath(module.FileName);
                if (destPath == null)
                {
                    Logger.ErrorFormat("保存先ディレクトリ外のファイル名のため、ダウンロードできません：{0}", module.FileName);
                    return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                }
                // 保存しようとしているモジュールが既に存在し、ハッシュチェックにパスすればダウンロードをスキップする
                if (File.Exists(destPath) && module.CheckSum.ToLower() == GetMD5HashString(destPath))
                {
                    Logger.DebugFormat("ダウンロード済みのため、スキップ：{0}", module.FileName);
                    continue;
                }

                // モジュールファイルをダウンロード
                BzResponse resp = this.updateIF.GetModule(module.FilePath, destPath);
                if (resp.IsError() || !resp.Downloaded)
                {
                    Logger.ErrorFormat("ファイルをダウンロードできませんでした：{0}", module.FileName);
                    return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                }

                // モジュールファイルをハッシュチェック。本来ハッシュチェック成功するはずのに失敗なら 206は無視し再ダウンロードでリトライ
                if (!CheckHash(module, destPath))
                {
                    if (resp.HttpStatusCode == HttpStatusCode.PartialContent)   // 206
                    {
                        Logger.Info("ハッシュチェックエラーでHttpStatusCode=206なので、ダウンロードをリトライ");
                        // モジュールファイルをダウンロード（リトライ）
                        resp = this.updateIF.GetModule(module.FilePath, destPath);
                        if (resp.IsError() || !resp.Downloaded)
                        {
                            Logger.ErrorFormat("リトライでファイルをダウンロードできませんでした：{0}", module.FileName);
                            return UpdateIF.UpdateStatus.ERROR_UNEXPECTED;
                        }

                        // モジュールファイルをハッシュチェック（リトライ）
                        if (!CheckHash(module, destPath))
                        {
                            return UpdateIF.UpdateStatus.ERROR_CHECK_SUM;
                        }
                    }
                    else
                    {
                        return UpdateIF.UpdateStatus.ERROR_CHECK_SUM;
                    }
                }

                Logger.InfoFormat("ファイルのダウンロード完了：{0}", module.FileName);
            }
            return UpdateIF.UpdateStatus.SUCCESS;
        }

        /// <summary>
        /// ハッシュチェック
        /// </summary>
        /// <param name="updateModule">ダウンロード済みモジュール</param>
        /// <param name="filePath">ダウンロード済みモジュール物理ファイル名</param>
        /// <returns>ハッシュチェックエラー時はfalse</returns>
        private static bool CheckHash(UpdateModuleListResponse updateModule, string filePath)
        {
            string fileHash = GetMD5HashString(filePath);
            // The server checksum is lower-cased to match the lower-case hex from
            // GetMD5HashString, so differences in letter case do not fail the check.
            if (updateModule.CheckSum.ToLower() != fileHash)
            {
                Logger.ErrorFormat("ファイル[{0}]のハッシュチェックエラー CheckSum:{1} ファイルから算出したハッシュ:{2}"
                    , updateModule.FileName, updateModule.CheckSum.ToLower(), fileHash);
                // The file is deleted so that a later run will not find it and skip it as already
                // downloaded.
                File.Delete(filePath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定したファイルのMD5ハッシュを算出します
        /// </summary>
        /// <param name="filePath">算出するファイルの名前（物理ファイル名）</param>
        private static string GetMD5HashString(string filePath)
        {
            using (MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider())
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] hash = csp.ComputeHash(stream);
                    // BitConverter yields upper-case pairs joined by dashes, such as "0A-FF". This
                    // line turns that into "0aff", which gives a 32-character string for an MD5
                    // hash.
                    return BitConverter.ToString(hash).ToLower().Replace("-", "");
                }
            }
        }

        /// <summary>
        /// 引数を生成
        /// </summary>
        /// <param name="list">応答パラメータ<see cref="UpdateModuleListResponse"/> のリスト</param>
        /// <returns>引数</returns>
        public string CreateArgument(IList<UpdateModuleListResponse> list)
        {
            // An empty list, or a file name that resolves outside SavePath, yields an empty
            // string.
            if (list == null || list.Count <= 0)
            {
                return string.Empty;
            }

            // Only the first module is used: its three values are the current process id, the
            // module's save path and its server URL.
            var args = new List<string>();
            var component = list[0];

            string process = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string path = GetModuleDestPath(component.FileName);
            if (path == null)
            {
                Logger.ErrorFormat("保存先ディレクトリ外のファイル名です：{0}", component.FileName);
                return string.Empty;
            }
            // A null URL becomes an empty value, so the argument string always holds three quoted
            // entries.
            string url = component.UpdateServerUrl ?? string.Empty;
            args.Add(process);
            args.Add(path);
            args.Add(url);

            string ret = "";
            // Each value is wrapped in double quotes, with a space before every value after the
            // first. For example, process 1234 with a null URL gives "1234" "<path>" "".
            args.ForEach(s => { ret += ret.Length > 0 ? " \"" + s + "\"" : "\"" + s + "\""; });
            return ret;
        }
        /// <summary>
        /// 保存ディレクトリ内のモジュール保存先パスを取得する。保存ディレクトリ外を指す場合はnull
        /// </summary>
        /// <param name="fileName">モジュールのファイル名</param>
        /// <returns>保存先パス</returns>
        private string GetModuleDestPath(string fileName)
        {
            // Path.Combine returns fileName alone when it is rooted, and GetFullPath resolves ..
            // segments. Both absolute names and names like ..\x.exe therefore end up outside
            // baseDir and are rejected.
            string combined = Path.Combine(this.SavePath, fileName);
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(this.SavePath) ? "." : this.SavePath);
            // Appending the separator stops a sibling directory such as C:\mods2 from passing a
            // prefix check against C:\mods.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(combined);
            // The comparison ignores case, as Windows file names do. The combined path is
            // returned, not the resolved fullPath.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return combined;
        }
        private List<UpdateModuleListResponse> GetUpdatableModuleList()
        {
            //サーバから自動アップデートモジュール リストを取得する
            long currentVersionLong = this.CurrentVersionLong;
            BzResponse moduleListRes = this.updateIF.GetUpdateModuleList(currentVersionLong);

            // アップデート
            Logger.InfoFormat("Checking newer version start. (CurrentVersion: {0}, Server url: {1})", currentVersionLong, this.ServerUrl);
            // A failure is logged with the HTTP and web status and turned into an empty list, so
            // CheckNewerVersionAvailable never surfaces it as an error.
            if (!moduleListRes.IsSuccess())
            {
                Logger.Warn("Update check failed '" + this.ServerUrl + "'. (HttpStatusCode: " + moduleListRes.HttpStatusCode + ", WebStatus: " + moduleListRes.WebErrorStatus + ", Msg: " + moduleListRes.GetMessages() + ")");
                return new List<UpdateModuleListResponse>(0);
            }

            // A successful reply whose ResultData is null returns null here instead of an empty
            // list.
            var list = (List<UpdateModuleListResponse>)moduleListRes.ResultData;
            return list;
        }
    }
}
