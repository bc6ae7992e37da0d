/*
 * Maps a row of the system_infos table, whose only declared column is an integer Version.
 */
using System;

using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// システム情報を保持するテーブルのレコードに対応するクラス
    /// </summary>
    [Table("system_infos")]
    public class SystemInfo : AbsBspfEntity
    {
        #region プロパティ
        /// <summary>
        /// バージョン
        /// </summary>
        public int Version
        {
            get;
            set;
        }
        #endregion
    }
}
