/*
 * Queries and bulk-inserts tags, where a tag is identified by its name plus its owning user id,
 * and a null user id marks a tag shared by all users.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    public class TagDaoImpl : AbsBspfDaoImpl<Tag>, ITagDao {

        public TagDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table tag.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<Tag> Query() {
            return Connection.Table<Tag>();
        }

        /// <summary>
        /// Without a user id only shared tags match; with one, that user's tags and the shared tags
        /// both match.
        /// </summary>
        public IEnumerable<Tag> GetByNamesAll(int? userId = null,params string[] names) {
            if (userId == null) {
                return Query().Where(t => t.UserId == null && names.Contains<string>(t.TagName));
            } else {
                return Query().Where(t => (t.UserId == userId || t.UserId == null) && names.Contains<string>(t.TagName));
            }
        }

        public int InsertAllWithOptimizing(IList<Tag> tags) {
            var names = tags.Select(t => t.TagName);
            // Stored tags with any of the names, for any user, are grouped by keys such as
            // '5___red' for user 5 or 'null___red' for a shared tag.
            var tagsExisting = Query().Where(t => names.Contains(t.TagName)).ToLookup(t => ((t.UserId == null) ? "null" : t.UserId.ToString()) + "___" + t.TagName);
            var tagsToInsert = new List<Tag>(tags.Count);
            String key;
            Tag existing;
            foreach (var tag in tags) {
                key = ((tag.UserId == null) ? "null" : tag.UserId.ToString()) + "___" + tag.TagName;
                // A tag already stored under the same key is not inserted; the stored row's
                // CopyCommonPropertiesTo is called with it instead.
                if (tagsExisting.Contains(key)) {
                    existing = tagsExisting[key].FirstOrDefault();
                    existing.CopyCommonPropertiesTo(tag);
                } else {
                    tagsToInsert.Add(tag);
                }                
            }
            // Returns how many tags were inserted, or 0 without a database call when all of them
            // already exist.
            if (tagsToInsert.Count <= 0) {
                return 0;
            } else {
                return this.InsertAll(tagsToInsert);
            }

        }
    }
}
