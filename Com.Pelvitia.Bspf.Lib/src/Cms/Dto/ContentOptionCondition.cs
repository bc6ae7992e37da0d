/*
 * Holds paging and tag-filter options for content queries. ApplyQuery adds Skip and Take to an
 * SQLite TableQuery. GetPredicate builds an in-memory filter that keeps contents related to any
 * included tag, looked up through the tag-relation DAO. Paging runs in the query, and tag
 * filtering runs on the fetched rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    /// <summary>コンテンツ取得API時のオプションを保存するDto。</summary>
    public class ContentOptionCondition {

        /// <summary>取得件数</summary>
        public int? Limit { get; set; }
        /// <summary>先頭から除外する件数</summary>
        public int? Offset { get; set; }

        /// <summary>取得対象とするタグ</summary>
        public IList<Tag> TagsIncluded { get; set; }

        /// <summary>取得対象とするタグに関する条件が指定されているか</summary>
        public bool IsExistsConditionTagIncluded { get { var l = TagsIncluded; return l != null && l.Count > 0; } }

        /// <summary>指定しているTAGのID指定を取得する。</summary>
        /// <returns>タグなし指定の場合は-1のみを含むリスト</returns>
        public virtual IList<int> GetTagIdsIncluded() {
            var l = TagsIncluded;
            // With no tags, the list holds only -1, so a Contains check against it matches only a
            // tag whose ID is -1.
            if (l == null || l.Count <= 0) {
                // 一致結果なしで必ずヒットしないオブジェクトを返却する。
                return new List<int>(1) { -1 };
            }

            var ret = new List<int>(l.Count);
            foreach (var t in l) {
                ret.Add(t.Id);
            }
            return ret;
        }

        /// <summary>
        /// パラメータに指定された条件をクエリーに対して適用する。
        /// </summary>
        /// <param name="query">適用対象クエリー</param>
        /// <returns>条件を適用したクエリー</returns>
        public virtual SQLite.TableQuery<Content> ApplyQuery(SQLite.TableQuery<Content> query) {
            // Skip runs before Take, so Offset 20 with Limit 10 returns rows 21 to 30; either may
            // be null to leave it out.
            if (Offset != null) {
                query = query.Skip(Offset.Value);
            }
            if (Limit != null) {
                query = query.Take(Limit.Value);
            }
            return query;
        }

        /// <summary>結果セット取得後の行フィルター。</summary>
        /// <param name="trDao">タグDAO</param>
        public virtual Func<Content, bool> GetPredicate(IContentTagRelationDao trDao) {
            // A null predicate means no filtering, so callers must check for null before applying
            // it.
            if (!IsExistsConditionTagIncluded) {
                // no filtering
                return null;
            }
            Func<Content, bool> f = null;
            var tagIds = GetTagIdsIncluded();
            if (tagIds != null) {
                // Fetches every relation row for the included tag IDs at once. A content passes if
                // it is related to any one of the tags, not all of them.
                var tm = trDao.Query().Where(x => tagIds.Contains(x.TagId)).ToArray();
                var cids = tm.Select(x => x.ContentId).ToList();
                f = (c) => cids.Contains(c.Id);
            }

            return f;
        }
    }   // end class ContentOptionCondition
}   // end namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
