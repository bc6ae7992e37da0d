/*
 * Refreshes the cached top page and related CMS content for the current login and server. Update
 * reads the cached top page first and, when offline, returns it without contacting the CMS.
 * Otherwise it runs the top page, message JSON, common resource and new-arrival updates in that
 * order. A failing step skips the steps after it. Failures are logged and the best available top
 * page is returned, unless softError is false.
 */
namespace Com.Pelvitia.Bspf.Lib.Logic
{
    using Com.Pelvitia.Bspf.Lib.Cms;
    using Com.Pelvitia.Bspf.Lib.Dto;
    using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
    using Com.Pelvitia.Bspf.Lib.Util;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Threading.Tasks;
    using Com.Pelvitia.Bspf.Lib.Persistence.CDef;

    public class TopPageLogic : ContentSaveLogic
    {

        public TopPageLogic(IBspfContext c)
            : base(c)
        {
        }

        public async Task<Content> Update(bool softError = true)
        {
            IContentCacheManager contentCacheManager = this.Context.PersistenceManager.ContentCacheManager;
            Content dbContent = contentCacheManager.GetTopPage(this.Server, this.LoginInfo);
            if (this.Context.IsOffline)
            {
                return dbContent;
            }
            try
            {
                // Only the top page result becomes the return value; the later steps update the
                // cache for their own entries.
                dbContent = await this.UpdateTopPage(dbContent);
                await this.UpdateMessageJson();
                await this.UpdateCommonResource();
                await this.UpdateNewArrivalList();
            }
            catch (System.Exception ex)
            {
                // With softError false, any failure from the four steps goes to the caller instead
                // of being logged.
                if (!softError)
                {
                    throw ex;
                }
                Logger.Warn("Unexpected error has occurred in Toppage updating process.", ex);
            }
            // This is the refreshed top page when UpdateTopPage succeeded, otherwise the cached
            // one, which may be null.
            return dbContent;
        }

        public async Task<Content> UpdateTopPage(Content dbContent = null)
        {
            IContentCacheManager contentCacheManager = this.Context.PersistenceManager.ContentCacheManager;
            // Callers may pass the cached entity to avoid a second cache lookup.
            if (dbContent == null)
            {
                dbContent = contentCacheManager.GetTopPage(this.Server, this.LoginInfo);
            }
            Content result = await this.Execute("f-root", this.LoginInfo, dbContent, false);
            return result;
        }

        public virtual async Task<Content> UpdateCommonResource()
        {
            var logic = new CommonResourceLogic(this, null, null, null);
            Content result = await logic.Update();
            return result;
        }

        public virtual async Task<Content> UpdateNewArrivalList()
        {
            // The new-arrival list is cached per user id and server id.
            Content entity = Context.PersistenceManager.ContentCacheManager.GetNewArrivalList(this.LoginInfo.UserId, this.Server.Id);
            Content baseEntity = await Execute("f-new_arrivals", this.LoginInfo, entity, false);
            return baseEntity;
        }

        public virtual async Task<Content> UpdateMessageJson()
        {
            IContentCacheManager contentCacheManager = this.Context.PersistenceManager.ContentCacheManager;
            Content entity = contentCacheManager.GetMessageJson(this.LoginInfo.UserId, this.Server.Id);
            // The cached ETag is sent along, or null when nothing is cached yet.
            string text = await this.CmsInterface.GetMessageJson(this.LoginInfo, entity == null ? null : entity.ETag);
            // An empty reply means there is nothing new, so the cached entity, which may be null,
            // is returned unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return entity;
            }
            DateTime now = DateTime.Now;
            // Invalid JSON throws here, before the cache is touched.
            JObject jObject = JObject.Parse(text);
            // On the first download a new entity is created with a fixed uuid and name, and then
            // filled in from the login info and server.
            if (entity == null)
            {
                entity = new Content();
                entity.ContentUuid = "m-json";
                entity.ContentName = "MessageJson";
                entity.ContentTypeAsContentType = ContentType.MessageJson;
                ContentUtil.Populate(entity, this.LoginInfo, this.Server);
            }
            entity.Description = text;
            // The stored ETag comes from the JSON "etag" field, not from a response header. It
            // becomes null when that field is absent, so the next request sends no ETag.
            entity.ETag = JsonUtil.OptString(jObject, "etag", null);
            // All timestamps get the same local-time instant, so the download, check and update
            // times always agree.
            entity.DownloadedAt = now;
            entity.LastCheckTimeOnCmsAt = now;
            entity.LastUpdatedOnCmsAt = now;
            entity.UpdatedAt = now;
            entity.UpdatedAtOnCmsOnDownloaded = now;
            contentCacheManager.RegisterOrUpdate(entity);
            return entity;
        }
    }
}
