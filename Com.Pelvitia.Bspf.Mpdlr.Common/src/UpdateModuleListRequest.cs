using System;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// 更新モジュール通知リクエスト用データクラス
    /// </summary>
    public class UpdateModuleListRequest
    {
        /// <summary>
        /// モジュール種別
        /// </summary>
        public enum MODULE_TYPE
        {
            /// <summary>
            /// 指定バージョンのみ
            /// </summary>
            SPECIFIC_VERSION = 0,

            /// <summary>
            /// 全モジュール
            /// </summary>
            ALL_MODULE = 1,
        };

        /// <summary>
        /// モジュール種別
        /// </summary>
        public MODULE_TYPE Type { get; set; }

        /// <summary>
        /// 現在バージョン一覧
        /// </summary>
        [RequestXml("version_info", HasChild = true)]
        public List<VersionInfo> VersionInfoList { get; set; }

        /// <summary>
        /// 更新モジュール通知リクエスト用データクラス
        /// </summary>
        public UpdateModuleListRequest()
        {
            // Starts with an empty list so the XML serializer and callers can add to it without a
            // null check.
            this.VersionInfoList = new List<VersionInfo>();
        }
    }

    /// <summary>
    /// サーバから取得したモジュールバージョン情報クラス
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// バージョン番号
        /// </summary>
        public long VersionNo { get; set; }

        /// <summary>
        /// パッケージ名
        /// </summary>
        public string PackageName { get; set; }

        public VersionInfo(long versionNo, string packageName)
        {
            this.VersionNo = versionNo;
            this.PackageName = packageName;
        }
    }
}
