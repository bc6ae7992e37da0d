using System;

using log4net;

using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence
{
    /// <summary>
    /// BSPFで使うSQLite3 DBの初期化処理と接続情報の保持を行うクラス。
    /// </summary>
    public abstract class SimpleSqliteOpenHelper : IDisposable
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SimpleSqliteOpenHelper));

        /// <summary>
        /// DB接続情報を保持するフィールド
        /// </summary>
        protected readonly SQLiteConnection Connection;

        /// <summary>
        /// ファイル名を含んだ（フルパスではない）DBのパス情報
        /// </summary>
        public readonly String PathOfDb;

        /// <summary>
        /// DBバージョン
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// データベースを作成。
        /// BSPF固有の処理呼びたい場合はオーバーライドする
        /// </summary>
        /// <param name="conn">接続情報</param>
        protected abstract void OnCreate(SQLiteConnection conn);

        /// <summary>
        /// ヘルパーのコンストラクタ
        /// </summary>
        /// <param name="path">SQLite DBのファイルパス</param>
        /// <param name="version">バージョン情報</param>
        public SimpleSqliteOpenHelper(String path, int version = 1)
        {
            // Kept for subclasses and callers. Version is stored but is not compared or acted on
            // anywhere in this class.
            PathOfDb = path;
            Version = version;

            // The second argument turns off storing DateTime as ticks, so date columns in every
            // entity are written as text.
            Connection = new SQLiteConnection(path, false);
            // Runs from the base constructor, before any subclass constructor body, so an override
            // must not depend on fields the subclass sets in its own constructor.
            OnCreate(Connection);
        }

        /// <summary>
        /// リソースを解放する
        /// </summary>
        public void Dispose()
        {
            // Close and Dispose failures are swallowed, so disposing never throws, even when
            // called twice.
            try
            {
                Connection.Close();
                Connection.Dispose();
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// 接続情報を取得
        /// </summary>
        /// <returns>接続情報</returns>
        public SQLiteConnection GetConnection()
        {
            return Connection;
        }

        /// <summary>
        /// データベースのバージョンアップ時の処理。
        /// デフォルトでは何もしない。必要な場合はオーバーライドする。
        /// </summary>
        /// <param name="conn">接続情報</param>
        /// <param name="preVersion">以前のDBバージョン</param>
        /// <param name="newVersion">新しいDBバージョン</param>
        protected virtual void OnUpgrade(SQLiteConnection conn, int preVersion, int newVersion)
        {
            // いまはなにもしない。
        }
    }
}
