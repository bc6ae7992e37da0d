using System;
using System.Collections.Generic;
using System.Net;
using EventHandler = System.EventHandler;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /** Cookie情報紐づけオブジェクト。 */
    public class BspfCookieManager
    {
        /** 内部クッキー情報。 */
        private readonly Dictionary<string, IDictionary<string, BspfCookieDto>> OriginCookieMap = new Dictionary<string, IDictionary<string, BspfCookieDto>>();
        /// <summary>
        /// Holds the last raw cookie string per origin; it is used only to decide whether a bulk
        /// update changed anything.
        /// </summary>
        private readonly Dictionary<string, string> OriginRawCookieMap = new Dictionary<string, string>();

        /** クッキーが更新されたときに呼ばれるイベント。 */
        public event EventHandler<CookieEventArgs> Updated;

        /** イベントを発火する。 */
        protected void OnUpdated(CookieEventArgs e)
        {
            // Handlers run on the caller's thread; AddOrUpdate(Uri, string) calls this after
            // releasing its lock.
            Updated?.Invoke(this, e);
        }

        /** Cookie生成元情報を作る。 */
        public static string GetOrigin(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            // スキーマ（プロトコル），ドメイン，ポートで orign を作る。
            var origin = uri.Scheme + "://" + uri.Host + ":" + uri.Port;
            return origin;
        }

        /**
         * 転送元ごとのCookie一覧を取得する。
         */
        public IDictionary<string, BspfCookieDto> GetByOrigin(string origin)
        {
            // A null or empty origin returns null rather than throwing.
            if (string.IsNullOrEmpty(origin))
            {
                return null;
            }

            lock (this)
            {
                IDictionary<string, BspfCookieDto> cookieMap;
                // Returns the stored inner dictionary itself, so changes made to it by a caller
                // change the manager's state.
                return OriginCookieMap.TryGetValue(origin, out cookieMap) ? cookieMap : null;
            }
        }

        /**
         * 次回リクエストに使用するCookieを取得する。
         */
        public BspfCookieDto GetCookie(string origin, string key)
        {
            if (key == null)
            {
                return null;
            }

            lock (this)
            {
                // GetByOrigin takes the same lock again; this is allowed because the lock is
                // re-entrant.
                var cookieMap = GetByOrigin(origin);
                if (cookieMap == null)
                {
                    return null;
                }

                return cookieMap.TryGetValue(key, out var cookieNow) ? cookieNow : null;
            }
        }

        /**
         * 検証目的で、Cookie値に入っている情報を、キーバリュー付きで取得する。
         * 
         * ※ これで取得できる値は、「検証」目的以外では基本的に使用不可。
         */
        public BspfCookieDto GetCookie(BspfCookieDto src)
        {
            if (src == null)
            {
                return null;
            }

            // Looks up by the origin and key of src and returns the stored instance, which may be
            // a different object than src.
            return GetCookie(src.Origin, src.Key);
        }

        /**
         * 転送元ごとのCookieを追加・更新する。
         */
        public BspfCookieDto AddOrUpdate(BspfCookieDto data)
        {
            // null、IDなし、格納先なし（転送元の値(String)が空）の場合は処理対象外。
            if (data == null)
            {
                return null;
            }

            var key = data.Key;
            var origin = data.Origin;
            // Only a null key is rejected, so an empty-string key is stored like any other.
            if (key == null || string.IsNullOrEmpty(origin))
            {
                return null;
            }

            lock (this)
            {
                var cookieMap = GetByOrigin(origin);
                if (cookieMap == null)
                {
                    // 新しくOriginを登録
                    cookieMap = new Dictionary<string, BspfCookieDto>();
                    // The inner map for an origin is created on its first cookie.
                    OriginCookieMap.Add(origin, cookieMap);
                }
                // 「同じKeyのCookies」を置き換える

                // ここで置き換えにより、古い情報が改めて検証される、ということは、認証再チェックなどが必要になるかもしれないが、
                // それは「法令（PFが検証するか）」などに依存するので、
                // ライブラリでは対応しない。

                if (!cookieMap.TryGetValue(key, out var cookieNow))
                {
                    cookieNow = null;
                }
                // The new object always replaces the stored one, even when the content is
                // identical.
                cookieMap[key] = data;

                // When key and value are unchanged, the new object inherits IsVerified from the
                // old one instead of resetting the flag.
                if (cookieNow != null && cookieNow.IsSameKeyValue(data))
                {
                    // 内容が更新されていない場合は、検証済みフラグを台無しにしないようにコピー。
                    data.IsVerified = cookieNow.IsVerified;
                }

                // Returns the replaced cookie, or null when the key was new for this origin.
                return cookieNow;
            }
        }

        /** Cookie 文字列の切り分け。 */
        private IDictionary<string, BspfCookieDto> BatchInsertFromRaw(string origin, string raw)
        {
            // An empty raw string removes the whole origin and returns an empty map. This relies
            // on the caller's lock because it edits OriginCookieMap directly.
            if (string.IsNullOrEmpty(raw))
            {
                OriginCookieMap.Remove(origin);
                return new Dictionary<string, BspfCookieDto>();
            }
            // Example: "a=1; b=x=y; c" yields a with "1", b with "x=y" (the split stops at the
            // first '='), and c with a null Value.
            var kvs = raw.Split(';');
            var cookieMap = new Dictionary<string, BspfCookieDto>();
            foreach (var c in kvs)
            {
                var val = c.Trim().Split(new[] { '=' }, 2);
                if (val != null && val.Length > 0)
                {
                    var dto = new BspfCookieDto
                    {
                        Origin = origin,
                        Key = val[0],
                        Value = val.Length >= 2 ? val[1] : null
                        // → 無いなら、「削除するか」ということになる。
                    };
                    // Each cookie goes through AddOrUpdate so that IsVerified survives for
                    // unchanged pairs.
                    AddOrUpdate(dto);
                    // 既存のマッピング（デフォルトのそれ）
                    cookieMap[val[0]] = dto;
                }
            }
            // After the inserts, keys that are absent from the new raw string are deleted from the
            // stored map.
            var current = GetByOrigin(origin);
            if (current != null)
            {
                // The keys are copied to a list first, because removing from a dictionary while
                // enumerating its Keys would throw.
                foreach (var k in new List<string>(current.Keys))
                {
                    if (!cookieMap.ContainsKey(k))
                    {
                        current.Remove(k);
                    }
                }
            }
            // The returned map holds the same cookie objects that were stored, not copies.
            return cookieMap;
        }

        /**
         * Cookie情報を（一括で）更新する。
         */
        public bool AddOrUpdate(Uri uri, string v)
        {
            var origin = GetOrigin(uri);
            if (string.IsNullOrEmpty(origin))
            {
                // A null Uri gives a null origin, and nothing is changed.
                return false; // パス破壊されているなどの状態なので、変更しない。
            }
            var check = false;
            IDictionary<string, BspfCookieDto> changeCookieMap = null;
            lock (this)
            {
                // データがなければ変化していない、とみなす。
                OriginRawCookieMap.TryGetValue(origin, out var oldRaw);

                // An empty value removes the raw entry instead of storing an empty string.
                if (string.IsNullOrEmpty(v))
                {
                    // 値が空で上書きすると、問題起きる。
                    OriginRawCookieMap.Remove(origin);
                }
                else
                {
                    OriginRawCookieMap[origin] = v;
                }

                // This runs inside the lock, which the direct map edits in BatchInsertFromRaw
                // depend on.
                changeCookieMap = BatchInsertFromRaw(origin, v);

                // Plain string comparison against the previous raw value. Example: a first call
                // with "" compares "" to null and reports a change.
                check = oldRaw != v;
            }
            if (check)
            {
                // The event is raised outside the lock, so handlers that call back into this
                // manager cannot block other threads holding it.
                OnUpdated(new CookieEventArgs(uri, origin, v, changeCookieMap));
            }
            return check;
        }
    }

    /*********************
     *** Event Argument ***
     ********************/

    public class CookieEventArgs : EventArgs
    {
        public virtual Uri Uri { get; protected set; }
        public virtual string Origin { get; protected set; }
        public virtual string Value { get; protected set; }

        /** 検証してないとこれはできない。なので、外によってもらう形が必要。 */
        public virtual IDictionary<string, BspfCookieDto> MappedValue { get; protected set; }

        /// <summary>
        /// MappedValue is null unless a map is passed in; AddOrUpdate(Uri, string) passes the map
        /// parsed from the new string.
        /// </summary>
        public CookieEventArgs(Uri uri, string origin, string val, IDictionary<string, BspfCookieDto> map = null)
        {
            Uri = uri;
            Origin = origin;
            Value = val;
            MappedValue = map;
        }
    }
}
