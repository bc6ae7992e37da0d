/*
 * Stores and looks up Content rows in a SQLite table through a DAO fetched from the context's
 * persistence manager on every call, filtering mostly by user id, server id and an identifier such
 * as uuid, slug or code. Writes go through RegisterOrUpdate, which fills defaults and chooses
 * insert or update by looking for a row with the same uuid, user and server. Remove and UpdateTags
 * also maintain the content_tag_relations table that links contents to tags. Listing methods build
 * a TableQuery sorted by UpdatedAt descending, then let each ContentOptionCondition narrow it in
 * SQL and optionally add an in-memory predicate. A row counts as available when the current time
 * lies within its publication window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
	public class SqliteContentCacheManagerImpl : AbsSqliteCacheManagerImpl<Content>, IContentCacheManager
	{
		public SqliteContentCacheManagerImpl (IBspfContext context) : base (context)
		{
		}

		/// <summary>
		/// Delegates to the user-id overload, so login must not be null.
		/// </summary>
		public Content GetContent (string contentUuid, LoginUserDto login, int? serverId = null)
		{
			return GetContent (contentUuid, login.UserId, serverId);
		}

		/// <summary>
		/// With no serverId the slug is matched across every server of the user, so several rows
		/// can come back.
		/// </summary>
		public IList<Content> GetContentsBySlag (string slag, LoginUserDto login, int? serverId = null)
		{
			IContentDao dao = GetDao ();
			if (serverId == null) {
				return dao.Query ().Where (x => x.Slug == slag && x.UserId == login.UserId).ToList ();
			}
			return dao.Query ().Where (x => x.Slug == slag && x.UserId == login.UserId && x.ServerId == serverId.Value).ToList ();
		}

		/// <summary>
		/// Returns the first matching row or null; without serverId a uuid present on several
		/// servers yields whichever row the query returns first.
		/// </summary>
		public Content GetContent (string contentUuid, int userId, int? serverId = null)
		{
			IContentDao dao = GetDao ();
			if (serverId == null) {
				return dao.Query ().Where (x => x.ContentUuid == contentUuid && x.UserId == userId).FirstOrDefault ();
			}
			return dao.Query ().Where (x => x.ContentUuid == contentUuid && x.UserId == userId && x.ServerId == serverId.Value).FirstOrDefault ();
		}

		public Content GetByKey (int contentId)
		{
			return GetDao ().GetByKey (contentId);
		}

		public IEnumerable<Content> GetByKeys (IEnumerable<int> keys)
		{
			// The query is lazy, so keys is read only when the result is enumerated.
			return GetDao ().Query ().Where (x => keys.Contains (x.Id));
		}

		public Content GetByCode (string contentCode, LoginUserDto login, int serverId)
		{
			IContentDao dao = GetDao ();
			return dao.Query ().Where (x => x.Code == contentCode && x.UserId == login.UserId && x.ServerId == serverId).FirstOrDefault ();
		}

		/// <summary>
		/// The DAO is looked up on each call rather than kept in a field.
		/// </summary>
		public IContentDao GetDao ()
		{
			return Context.PersistenceManager.SqlHelper.GetContentDao ();
		}

		/// <summary>
		/// Every argument is optional: now defaults to the local current time and a passed dao lets
		/// callers reuse one. Both publication bounds are inclusive, so a row ending at 12:00 still
		/// matches when now is exactly 12:00.
		/// </summary>
		public SQLite.TableQuery<Content> GetAvailableQuery (LoginUserDto login = null, int? serverId = null, IContentDao dao = null, DateTime? now = null)
		{
			if (now == null) {
				now = DateTime.Now;
			}
			if (dao == null) {
				dao = GetDao ();
			}
			SQLite.TableQuery<Content> query = dao.Query ().Where (x => x.PublicationBeginAt <= now.Value && now.Value <= x.PublicationEndAt);
			if (login != null) {
				query = query.Where (x => x.UserId == login.UserId);
			}
			if (serverId != null) {
				query = query.Where (x => x.ServerId == serverId.Value);
			}
			return query;
		}

		/// <summary>
		/// Registers the or update.
		/// </summary>
		/// <param name="content">Content.</param>
		public void RegisterOrUpdate (Content content)
		{
			// A null content is ignored silently, while a missing uuid throws.
			if (content == null) {
				return;
			}
			// validate
			if (string.IsNullOrEmpty (content.ContentUuid)) {
				throw new ArgumentException ("ContentUuid is required.");
			}
			// default value
			if (content.PublicationBeginAt == null) {
				content.PublicationBeginAt = Content.DATE_BEGIN;
			}
			if (content.PublicationEndAt == null) {
				content.PublicationEndAt = Content.DATE_END;
			}
			if (content.UserId == null) {
				content.UserId = LoginUserDto.InstanceNoLogin.UserId;
			}
			if (content.LastUpdatedOnCmsAt == null) {
				content.LastUpdatedOnCmsAt = DateTime.Now;
			}
			if (content.DownloadedAt == null) {
				content.DownloadedAt = DateTime.Now;
			}
			// With a null ServerId the lookup ignores the server, so a row for the same uuid and
			// user on any server is updated.
			Content existing = GetContent (content.ContentUuid, content.UserId.Value, content.ServerId);
			IContentDao dao = GetDao ();
			if (existing == null) {
				dao.Insert (content);
				Logger.Info ("Content is registered (ContentUuidId: " + content.ContentUuid + ")");
			} else {
				// Copying Id makes Update hit the existing row, and copying CreatedAt stops the
				// caller's value from replacing the stored creation time.
				content.Id = existing.Id;
				content.CreatedAt = existing.CreatedAt;
				dao.Update (content);
				Logger.Info ("Content is updated (ContentUuidId: " + content.ContentUuid + ")");
			}
			return;
		}

		public bool Remove (Content content)
		{
			// Nothing identifies the row only when Id, uuid and UserId are all unset.
			if (content == null || (content.Id <= 0 && string.IsNullOrEmpty (content.ContentUuid) && content.UserId == null)) {
				return false;
			}
			if (content.Id <= 0) {
				// Without an Id the row is found by uuid and user on any server.
				content = GetContent (content.ContentUuid, content.UserId.Value);
				if (content == null) {
					return false;
				}
			}
			IContentDao dao = GetDao ();
			// Tag relations are removed only when at least one content row was deleted.
			bool result = dao.Delete (content) > 0;
			if (result) {
				IContentTagRelationDao relationDao = Context.PersistenceManager.SqlHelper.GetContentTagRelationDao ();
				relationDao.ExecuteRawQuery ("DELETE FROM content_tag_relations WHERE ContentId = " + content.Id);
			}
			return result;
		}

		public IList<Content> GetByUuids (LoginUserDto login, ICollection<string> ids, params ContentOptionCondition[] optionConditions)
		{
			// An empty id list returns before the login check, so a null login with no ids does
			// not throw.
			if (ids == null || ids.Count <= 0) {
				return new List<Content> (0);
			}
			if (login == null) {
				throw new ArgumentException ("login is required.");
			}
			IContentDao dao = GetDao ();
			SQLite.TableQuery<Content> query = dao.Query ().Where (x => x.UserId == login.UserId && ids.Contains (x.ContentUuid));
            SQLite.TableQuery<Content> q = query.OrderByDescending (x => x.UpdatedAt);
			if (optionConditions == null || optionConditions.Length <= 0) {
				return q.ToList ();
			}
			IEnumerable<Content> listOfOption = null;
			IContentTagRelationDao tagRelDao = Context.PersistenceManager.SqlHelper.GetContentTagRelationDao ();
			// ApplyQuery narrows the SQL query; a non-null predicate is applied in memory over the
			// rows the query returns.
			foreach (ContentOptionCondition oc in optionConditions) {
				q = oc.ApplyQuery (q);
				Func<Content, bool> pred = oc.GetPredicate (tagRelDao);
				if (pred != null) {
					if (listOfOption == null) {
						listOfOption = q.Where (pred);
					} else {
						listOfOption = listOfOption.Where (pred);
					}
				}
			}
			if (listOfOption != null) {
				return listOfOption.ToList ();
			}
			return q.ToList ();
		}

		/// <summary>
		/// Empty or null tags leave the content's tags untouched. Existing tags linked to the
		/// content (global or owned by its user) are grouped by name; an incoming tag matches when
		/// names are equal and both UserIds are null or equal. For example, with links to A(user 5)
		/// and B(global) and input A(user 5), C(global): A is updated, C inserted, B's link deleted
		/// and a link to C added.
		/// </summary>
		public void UpdateTags (Content content, IList<Tag> tags)
		{
			if (tags == null || tags.Count <= 0) {
				return;
			}
			IContentTagRelationDao contentTagRelationDao = Context.PersistenceManager.SqlHelper.GetContentTagRelationDao ();
			ITagDao tagDao = Context.PersistenceManager.SqlHelper.GetTagDao ();
			List<ContentTagRelation> relations = contentTagRelationDao.Query ().Where (ct => ct.ContentId == content.Id).ToList ();
			List<int> relTagIds = relations.Select (ct => ct.TagId).ToList ();

			List<Tag> existingTags = tagDao.Query ().Where (t => relTagIds.Contains (t.Id) && (t.UserId == null || t.UserId == content.UserId)).ToList ();

			// detect tag
			var tagNameMap = new Dictionary<string, List<Tag>> (existingTags.Count);
			foreach (Tag tag in existingTags) {
				var key = tag.TagName;
				if (tagNameMap.ContainsKey (key)) {
					tagNameMap [key].Add (tag);
				} else {
					var list = new List<Tag> (2);
					list.Add (tag);
					tagNameMap [key] = list;
				}
			}

			List<Tag> updateTagList = new List<Tag> (existingTags.Count);
			List<Tag> insertTagList = new List<Tag> (tags.Count);
			foreach (Tag newTag in tags) {
				List<Tag> targetList = null;
				if (tagNameMap.TryGetValue (newTag.TagName, out targetList)) {
					bool exists = false;
					foreach (Tag target in targetList) {
						if ((newTag.UserId == null && target.UserId == null) || (newTag.UserId != null && target.UserId != null && newTag.UserId.Value == target.UserId.Value)) {
							exists = true;
							target.TagName = newTag.TagName;
							target.TagType = newTag.TagType;
							updateTagList.Add (target);
							break;
						}
					}
					if (!exists) {
						insertTagList.Add (newTag);
					}
				} else {
					insertTagList.Add (newTag);
				}
			}
			// insert or update
			tagDao.InsertAllWithOptimizing (insertTagList);
			tagDao.UpdateAll (updateTagList);
			// update relations
			Dictionary<int, Tag> newTagIdMap = new Dictionary<int, Tag> (updateTagList.Count);
			foreach (Tag target in updateTagList) {
				newTagIdMap [target.Id] = target;
			}
			SQLite.TableQuery<ContentTagRelation> q = contentTagRelationDao.Query ().Where (r => r.ContentId == content.Id);
			List<ContentTagRelation> currentRelations = q.OrderBy (r => r.Id).ToList ();
			List<ContentTagRelation> relationsToBeDeleted = currentRelations.Where (r => !newTagIdMap.ContainsKey (r.TagId)).ToList ();
			contentTagRelationDao.DeleteAll (relationsToBeDeleted);
			List<ContentTagRelation> relationsToBeInserted = new List<ContentTagRelation> (insertTagList.Count);
			// Each new relation takes newTag.Id as it stands after the insert above.
			foreach (Tag newTag in insertTagList) {
				ContentTagRelation tagRelation = new ContentTagRelation {
					TagId = newTag.Id,
					ContentId = content.Id,
				};
				relationsToBeInserted.Add (tagRelation);
			}
			contentTagRelationDao.InsertAll (relationsToBeInserted);
		}

		/// <summary>
		/// Inserts the whole list in one call through the given DAO.
		/// </summary>
		void InsertAllWithOptimizing (ITagDao dao, IList<Tag> tags)
		{
			dao.InsertAll (tags);
		}

		/// <summary>
		/// Both server and login are required; the same option-condition handling as GetByUuids
		/// then applies.
		/// </summary>
		public IList<Content> GetRegisteredList (LoginUserDto loginUserDto, Server srv, params ContentOptionCondition[] optionConditions)
		{
			if (srv == null) {
				throw new ArgumentException ("Server is required.");
			}
			if (loginUserDto == null) {
				throw new ArgumentException ("Login info is required.");
			}
			IContentDao dao = GetDao ();
			SQLite.TableQuery<Content> q = dao.Query ().Where (x => x.UserId == loginUserDto.UserId && x.ServerId == srv.Id).OrderByDescending (x => x.UpdatedAt);
			if (optionConditions == null || optionConditions.Length <= 0) {
				return q.ToList ();
			}
			IEnumerable<Content> listOfOption = null;
			IContentTagRelationDao tagRelDao = Context.PersistenceManager.SqlHelper.GetContentTagRelationDao ();
			foreach (ContentOptionCondition oc in optionConditions) {
				q = oc.ApplyQuery (q);
				Func<Content, bool> pred = oc.GetPredicate (tagRelDao);
				if (pred != null) {
					listOfOption = (listOfOption ?? q).Where (pred);
				}
			}
			return (listOfOption ?? q).ToList ();
		}

		/// <summary>
		/// Gets the expired list.
		/// </summary>
		/// <returns>The expired list.</returns>
		/// <param name="loginUserDto">Login user dto.</param>
		public IList<Content> GetExpiredList (LoginUserDto loginUserDto = null, Server srv = null)
		{
			// A row is expired when its publication window has ended or its status is Deleted.
			// User and server filters run in memory after loading every such row, and a null
			// argument drops that filter.
			DateTime now = DateTime.Now;
			IContentDao dao = GetDao ();
            SQLite.TableQuery<Content> q = dao.Query ().Where (c => c.PublicationEndAt < now || c.ContentStatus == ContentStatus.Deleted.Code);
            return q.ToList().Where(c =>
            {
                bool a = loginUserDto == null || (c.UserId == loginUserDto.UserId);
                if (a)
                {
                    return (srv == null) || (c.ServerId == srv.Id);
                }
                return false;
            }).ToList();
		}

		/// <summary>
		/// Finds the start page by the uuid derived from the server's start content id, without
		/// checking the publication window; server and loginUserDto must not be null.
		/// </summary>
		public Content GetTopPage (Server server, LoginUserDto loginUserDto)
		{
			string uuid = ContentUtil.GetUuidOfFolder (server.ContentIdOfStartPage);
			IContentDao dao = GetDao ();
			return dao.Query ().Where (c => c.ServerId == server.Id && c.UserId == loginUserDto.UserId && c.ContentUuid == uuid).FirstOrDefault ();
		}

		/// <summary>
		/// Unlike GetTopPage this matches any user but counts only rows inside their publication
		/// window.
		/// </summary>
		public bool IsAnyTopPageAvailable (Server server)
		{
			if (server == null) {
				return false;
			}
			string rootId = ContentUtil.GetUuidOfFolder (server.ContentIdOfStartPage);
			var query = GetAvailableQuery (null, server.Id);
			return query.Where (c => c.ContentUuid == rootId).Count () > 0;
		}

		/// <summary>
		/// A null condition returns all available rows; otherwise each non-empty field adds an
		/// equality filter, and empty strings are skipped.
		/// </summary>
		public IEnumerable<Content> SearchFromAvailable (Content condition = null, LoginUserDto login = null, int? serverId = null)
		{
			var query = GetAvailableQuery (login, serverId);
			if (condition == null) {
				return query;
			}
			if (!string.IsNullOrEmpty (condition.ContentName)) {
				query = query.Where (c => c.ContentName == condition.ContentName);
			}
			if (!string.IsNullOrEmpty (condition.Slug)) {
				query = query.Where (c => c.Slug == condition.Slug);
			}
			if (!string.IsNullOrEmpty (condition.ContentUuid)) {
				query = query.Where (c => c.ContentUuid == condition.ContentUuid);
			}
			if (!string.IsNullOrEmpty (condition.Code)) {
				query = query.Where (c => c.Code == condition.Code);
			}
			return query;
		}

		public int RemoveAll (int userId, int? serverId = null)
		{
			// Example: userId 3 and serverId 7 give "DELETE FROM contents WHERE UserId = ? AND
			// ServerId = 7" with 3 bound to the placeholder; the trailing space keeps AND
			// separated. Returns the affected row count, and unlike Remove it leaves
			// content_tag_relations alone.
			string sql = string.Format ("DELETE FROM {0} WHERE {1} = ? ", "contents", "UserId");
			if (serverId != null) {
				sql += string.Format ("AND {0} = {1}", "ServerId", serverId.Value);
			}
			return GetDao ().ExecuteNonQuery (sql, userId);
		}

		/// <summary>
		/// Null arguments skip their filter, so two nulls return every row; the query runs when
		/// enumerated.
		/// </summary>
		public IEnumerable<Content> Select (int? userId, int? serverId)
		{
			SQLite.TableQuery<Content> query = GetDao ().Query ();
			if (userId != null) {
				query = query.Where (x => x.UserId == userId.Value);
			}
			if (serverId != null) {
				query = query.Where (x => x.ServerId == serverId.Value);
			}
			return query;
		}

		public Content GetCommonResource (int serverId)
		{
			// Matches by server only, not by user, returning the first row found.
			return GetDao ().Query ().Where (x => x.ServerId == serverId && x.ContentUuid == "f-common_materials").FirstOrDefault ();
		}

		public Content GetNewArrivalList (int userId, int serverId)
		{
			return GetDao ().Query ().Where (x => x.UserId == userId && x.ServerId == serverId && x.ContentUuid == "f-new_arrivals").FirstOrDefault ();
		}

		public Content GetMessageJson (int userId, int serverId)
		{
			// Matches by content type rather than uuid, returning the first row of that type.
			return GetDao ().Query ().Where (x => x.UserId == userId && x.ServerId == serverId && x.ContentType == ContentType.MessageJson.Code).FirstOrDefault ();
		}
	}
}
