/*
 * Opens an SQLite store at a given path and hands out a local-storage DAO built on its connection.
 * OnCreate creates the local-storage and system-info tables and keeps a SystemInfo row with key 1
 * that records the version. When that row holds another version, OnUpgrade runs before the row is
 * rewritten.
 */
using System;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Storage;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Storage.Impl;
using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Storage;

namespace Com.Pelvitia.Bspf.Lib.Persistence
{
    /// <summary>
    /// BSPF Storage経由で利用する端末内ストレージのSQLite３管理クラス。ローカルストレージ用DAOを生成＆提供する。
    /// </summary>
    public class StorageSqliteOpenHelper : SimpleSqliteOpenHelper
    {
        /// <summary>
        /// ファイルのパスと、初期バージョンを受け取ってDBOpenHelperを生成、返却する
        /// </summary>
        /// <param name="path">SQLite3のDBファイルのパス</param>
        /// <param name="version">バージョン</param>
        public StorageSqliteOpenHelper(string path, int version = 1) : base(path, version) { }

        /// <summary>
        /// ローカルストレージ用DAOを返却する
        /// </summary>
        /// <returns>ローカルストレージ用DAO</returns>
        public virtual ILocalStorageDao GetLocalStorageDao() {
            // A new DAO instance is built on each call.
            return new LocalStorageDaoImpl(GetConnection());
        }

        protected override void OnCreate(SQLiteConnection conn)
        {
            // VACUUM rebuilds the database file before the tables are created.
            conn.Execute("VACUUM;");
            // ローカルストレージ用テーブルを作成
            conn.CreateTable<LocalStorage>();
            
            // BSPFの情報用テーブルを作成
            conn.CreateTable<SystemInfo>();

            // SystemInfoを取得して、存在有無チェック
            SystemInfo si = conn.Find<SystemInfo>(1);
            // 存在しない場合
            if (null == si)
            {
                // SystemInfoを作成し、バージョンをセット
                si = new SystemInfo();
                // With no row under key 1, the database counts as new: it is stamped with the
                // current version and OnUpgrade never runs.
                si.Version = Version;

                // 有効日時関連のプロパティ準備
                si.PrepareForInserting(null);

                // 挿入
                conn.Insert(si);
                return;
            }
            // 存在する場合
            else
            {
                // DBのバージョンと一致している場合、何もせずに終了する
                if (Version.Equals(si.Version)) {
                    // The versions match, so neither OnUpgrade nor the row update runs.
                    return;
                }

                // アップデートを行う
                OnUpgrade(conn, si.Version, Version);

                // アプリバージョンを更新
                si.Version = Version;

                // 有効日時関連のプロパティ準備
                si.PrepareForUpdating(null);

                // 更新
                conn.Update(si);
                // OnUpgrade runs before the row is saved: with stored version 1 and current 2,
                // OnUpgrade(conn, 1, 2) runs first and the row then reads 2.
                return;
            }
        }
    }
}
