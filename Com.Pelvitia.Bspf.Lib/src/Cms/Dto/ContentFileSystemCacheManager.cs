/*
 * Caches open IContentFileSystem instances by content UUID, user ID and server ID, keeping several
 * per key in registration order. KeyList records one key per registration, and when it grows past
 * Capacity the oldest key is dequeued and the oldest file system under it is removed and disposed.
 * KeyMap maps each file system back to its key, so Remove and the URL lookup work without the
 * content. Each public method does its map work under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    /// <summary>コンテンツ毎のファイルシステムのインスタンスを管理する。
    /// <para>１コンテンツ対して、複数のファイルシステムを保持するのでそれを頻繁に生成させないための管理クラス。</para></summary>
    public class ContentFileSystemCacheManager {

        /// <summary>キャパシティ</summary>
        public readonly int Capacity;

        /// <summary>記録した順にキーを保持する</summary>
        private readonly Queue<string> KeyList = new Queue<string>();

        /// <summary>キーごとのファイルシステムを保持する。</summary>
        private readonly Dictionary<string, LinkedList<IContentFileSystem>> FileSystemMap;

        /// <summary>ファイルシステムからキーを検索可能にする。</summary>
        private readonly Dictionary<IContentFileSystem, string> KeyMap;

        /// <summary>
        /// Zero or negative capacity throws; the capacity also presizes both dictionaries.
        /// </summary>
        public ContentFileSystemCacheManager(int capacity = 100) {
            if (capacity <= 0) {
                throw new ArgumentException("Capacity must be greater equal 1.");
            }
            Capacity = capacity;
            FileSystemMap = new Dictionary<string, LinkedList<IContentFileSystem>>(capacity);
            KeyMap = new Dictionary<IContentFileSystem, string>(capacity);
        }

        /// <summary>
        /// 指定したuuidをキーにマッピングされたファイルシステムがキャッシュに存在していれば取得する。
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public virtual IContentFileSystem GetAvailableFileSystemCache(string uuid, int userId, int serverId) {
            lock (this) {
                var key = GetKey(uuid, userId, serverId);
                LinkedList<IContentFileSystem> lst;
                // Only the newest file system of the key is considered. If it is disposed the
                // result is null, even when older ones under the key are still open.
                if (!FileSystemMap.TryGetValue(key, out lst)) {
                    return null;
                }
                if (lst.Count <= 0) {
                    return null;
                }
                var ret = lst.Last.Value;
                return ret.IsDisposed ? null : ret;
            }
        }

        /// <summary>
        /// Urlをキーに存在しているキャッシュがあれば取得する。（ルートディレクトリまで一致している場合のみ）
        /// </summary>
        /// <param name="url">一致させたいUrl</param>
        /// <returns>一致するFileSystem</returns>
        public virtual IContentFileSystem GetAvailableFileSystemCacheByUrl(Uri url) {
            lock (this) {
                // Linear scan over every cached file system, comparing root directories from
                // PathUtil.GetRootDirFromUrl2. The first match wins, and Dictionary enumeration
                // order is not guaranteed.
                foreach (IContentFileSystem f in KeyMap.Keys) {
                    if (PathUtil.GetRootDirFromUrl2(f.RootUri) == PathUtil.GetRootDirFromUrl2(url.ToString())) {
                        return f;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// キーを取得する。
        /// </summary>
        /// <param name="uuid">コンテンツユニークID</param>
        /// <param name="userId">ユーザーID</param>
        /// <param name="serverId">サーバーID</param>
        /// <returns></returns>
        protected virtual string GetKey(string uuid, int userId, int serverId) {
            // Example: uuid "abc", user 5, server 1 gives "|abc|5|1|"; the bars keep the fields
            // from running together.
            return string.Concat("|", uuid, "|", userId, "|", serverId, "|");
        }

        /// <summary>
        /// キーを取得する。
        /// </summary>
        /// <param name="c">コンテンツエンティティ</param>
        /// <returns></returns>
        protected virtual string GetKey(Content c) {
            // A missing UserId becomes -1 and a missing ServerId becomes 1, so such content still
            // gets a key.
            return GetKey(c.ContentUuid, c.UserId ?? -1, c.ServerId ?? 1);
        }

        /// <summary>
        /// <paramref name="content"/>と<paramref name="fs"/>をひも付けて記録する。
        /// リソースが解放されると自動的に本キャッシュは、<paramref name="fs"/>を<see cref="Unregister"/>させリソース
        /// が解放されるので注意が必要。
        /// </summary>
        /// <param name="content">コンテンツ</param>
        /// <param name="fs">ファイルシステム</param>
        public virtual void Register(Content content, IContentFileSystem fs) {
            var key = GetKey(content);
            lock (this) {
                // Registering the same file system twice is ignored, so each file system lives
                // under exactly one key.
                if (KeyMap.ContainsKey(fs)) {
                    return;
                }

                // マップ生成
                KeyList.Enqueue(key);
                LinkedList<IContentFileSystem> lst;
                if (!FileSystemMap.TryGetValue(key, out lst)) {
                    lst = new LinkedList<IContentFileSystem>();
                    FileSystemMap[key] = lst;
                }

                // New entries go to the tail. GetAvailableFileSystemCache reads the tail, and
                // RemoveOldest takes the head.
                lst.AddLast(fs);
                KeyMap[fs] = key;

                // 容量オーバー分削除
                while (KeyList.Count > Capacity) {
                    // Remove and Unregister leave their keys in KeyList, so a dequeued key may
                    // find nothing and evict nothing. The loop still ends because every pass
                    // shrinks the queue. Example with capacity 2: a third Register evicts the
                    // oldest file system of the first registration's key.
                    ReduceCache();
                }
            }
        }

        /// <summary>キャパシティを満たすように最古のデータを削除する。</summary>
        private void ReduceCache() {
            // Empty queue: nothing to reduce.
            if (KeyList.Count <= 0) {
                return;
            }
            var key = KeyList.Dequeue();
            RemoveOldest(key);
        }

        /// <summary>ファイルシステムをディスポーズする</summary>
        /// <param name="key"></param>
        private void RemoveOldest(string key) {
            LinkedList<IContentFileSystem> lst;
            if (!FileSystemMap.TryGetValue(key, out lst)) {
                return;
            }
            if (lst.Count > 0) {
                // Lists grow at the tail, so the head is the oldest entry for this key. It is
                // removed before being disposed, since disposing takes it out of the cache too.
                var ret = lst.First.Value;
                lst.RemoveFirst();
                KeyMap.Remove(ret);
                if (!ret.IsDisposed) {
                    ret.Dispose();
                }
            }
            // An emptied list is dropped, so lookups for the key report no cache.
            if (lst.Count <= 0) {
                FileSystemMap.Remove(key);
            }
        }


        /// <summary>ファイルシステムをすべてディスポーズする。</summary>
        /// <param name="key"></param>
        private IList<IContentFileSystem> RemoveAll(string key) {
            // Returns every removed file system, including ones that were already disposed; an
            // absent key gives an empty list.
            LinkedList<IContentFileSystem> lst;
            if (!FileSystemMap.TryGetValue(key, out lst)) {
                return new List<IContentFileSystem>(0);
            }
            var ret = new List<IContentFileSystem>(lst.Count);
            while (lst.Count > 0) {
                var a = lst.First.Value;
                lst.RemoveFirst();
                KeyMap.Remove(a);
                if (!a.IsDisposed) {
                    a.Dispose();
                }

                ret.Add(a);
            }

            FileSystemMap.Remove(key);
            return ret;
        }

        /// <summary>
        /// 記録からコンテンツに関する紐付けを削除する。
        /// </summary>
        /// <param name="content">コンテンツ情報。</param>
        /// <param name="oldestOnly">一番古いデータのみを対象にする。</param>
        public void Unregister(Content content, bool oldestOnly = false) {
            // A null content is ignored.
            if (content == null) {
                return;
            }
            var key = GetKey(content);
            lock (this) {
                // With oldestOnly only the head of the key's list is disposed; otherwise every
                // file system of the key is disposed. KeyList keeps its entries in both cases.
                if (oldestOnly) {
                    //一番古いデータのみ削除
                    RemoveOldest(key);
                } else {
                    RemoveAll(key);
                }
            }
        }

        /// <summary>
        ///  記録からファイルシステム情報を削除する。
        /// </summary>
        /// <param name="fs"></param>
        public void Remove(IContentFileSystem fs) {
            // Remove only forgets fs: unlike RemoveOldest and RemoveAll it does not dispose it,
            // and its KeyList entry stays.
            if (fs == null) {
                return;
            }
            string key;
            lock (this) {
                // A file system that was never registered, or was already removed, is ignored.
                if (!KeyMap.TryGetValue(fs, out key)) {
                    return;
                }
                KeyMap.Remove(fs);

                LinkedList<IContentFileSystem> lst;
                if (!FileSystemMap.TryGetValue(key, out lst)) {
                    return;
                }
                if (!lst.Contains(fs)) {
                    return;
                }
                lst.Remove(fs);
                // The list is kept while other file systems remain under the same key.
                if (lst.Count > 0) {
                    return;
                }
                FileSystemMap.Remove(key);
            }
        }

        /// <summary>
        /// 記録している項目をすべて、ディスポースして消去する。
        /// </summary>
        public IList<IContentFileSystem> Clear() {
            lock (this) {
                // The keys are copied first because RemoveAll deletes from FileSystemMap during
                // the loop.
                var keys = new List<string>(FileSystemMap.Keys);
                var ret = new List<IContentFileSystem>(keys.Count * 3);
                foreach (var key in keys) {
                    var r = RemoveAll(key);
                    ret.AddRange(r);
                }
                // The queue is emptied too, since every list it refers to is gone.
                KeyList.Clear();

                return ret;
            }
        }
    }   // end cldss ContentFileSystemCacheManager
}   // end namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
