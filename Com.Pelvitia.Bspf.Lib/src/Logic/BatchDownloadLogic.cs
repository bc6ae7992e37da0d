/*
 * Creates batch download records, each a BatchDownload row plus one DownloadState detail row per
 * item to fetch, and marks them finished. Registration builds the batch from the login info and
 * server held by a context and passes it through the manager's duplicate check. Detail rows are
 * added only when the object returned is the one just built; they are fetched from the CMS
 * according to the download type. RegisterUpdating does the same for a given set of contents.
 * Cleanup closes a batch once none of its detail rows is left unfinished.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Com.Pelvitia.Bspf.Lib.Logic
{
    public class BatchDownloadLogic : AbsCmsSessionLogic
    {
        /// <summary>
        /// Batch rows are stored and updated through this manager, taken from the context's
        /// persistence manager at construction.
        /// </summary>
        protected readonly IBatchDownloadManager Manager;
        /// <summary>
        /// Detail rows are read through this manager; Cleanup uses it to find the rows that belong
        /// to a batch.
        /// </summary>
        protected readonly IDownloadStateManager DsManager;

        public BatchDownloadLogic(IBspfContext context) : base(context)
        {
            this.Manager = context.PersistenceManager.BatchDownloadManager;
            this.DsManager = context.PersistenceManager.DownloadStateManager;
        }

        /// <summary>
        /// A null entry returns at once. The query and update run on a thread-pool task, so the
        /// caller's thread does not block on the database.
        /// </summary>
        public async Task Cleanup(BatchDownload entry)
        {
            if (entry == null)
            {
                return;
            }
            await Task.Run(() =>
            {
                // Only rows for the batch's own user and server are read, and of those only rows
                // carrying this batch's id and not in the Finished state are counted.
                var tgt = this.DsManager.Select(entry.UserId, entry.ServerId)
                    .Where(x =>
                           x.BatchDownloadId != null
                           && x.BatchDownloadId == entry.Id
                           && x.DownloadingState != ProcessState.Finished.Code
                           );
                // While even one detail row is still unfinished the batch is left as it is, so
                // calling Cleanup early does no harm and it can be called again later.
                if (tgt.Count() > 0)
                {
                    return;
                }
                entry.SetupFinished();
                this.Manager.Update(entry);
            });
        }

        /// <summary>
        /// Null gives null. The returned object may be a batch that already exists rather than the
        /// one passed in, and callers tell the two apart by reference.
        /// </summary>
        public BatchDownload RegisterWithDuplicatedCheck(BatchDownload entry)
        {
            if (entry == null)
            {
                return null;
            }
            return this.Context.PersistenceManager.BatchDownloadManager.RegisterWithDuplicatedCheck(entry);
        }

        /// <summary>
        /// Fills in defaults before building the batch. With a uuid and no type, the type becomes
        /// Folder or Content from the uuid, and an empty name takes the matching label. With no
        /// uuid and no type the batch is AllInSite. Any name still empty becomes the download-all
        /// label, including for an explicit type.
        /// </summary>
        public async Task<BatchDownload> RegisterWithDuplicatedCheck(
                IBspfContext context,
                string uuid,
                string name = null,
                DownloadType type = null,
                CountOfItemsDto itemDto = null,
                bool completionNotice = true
            )
        {
            if (context == null)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(uuid) && type == null)
            {
                var wkType = ContentUtil.IsUuidFolder(uuid) ? DownloadType.Folder : DownloadType.Content;
                type = wkType;
                if (string.IsNullOrEmpty(name))
                {
                    var wkName = type == DownloadType.Folder ? ControlResources.Label_Folder : ControlResources.Label_Content;
                    name = wkName;
                }
            }
            if (type == null)
            {
                type = DownloadType.AllInSite;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = ControlResources.Label_Download_All;
            }

            BatchDownload ret,
                      ntt;
            // The context's monitor is held while its login info and server are read into the new
            // entity, so the access token and its expiry are taken together.
            lock (context)
            {
                var loginav = context.LoginInfo;
                // A content uuid starts with one content counted, and anything else starts with
                // zero. A given itemDto then overwrites this count.
                var isc = ContentUtil.IsUuidContent(uuid) ? 1 : 0;
                var wkRet = new BatchDownload
                {
                    DownloadType = type.Code,
                    Uuid = uuid,
                    UserId = context.LoginInfo.UserId,
                    ServerId = context.Server.Id,
                    DownloadingState = ProcessState.NotStarted.Code,
                    ApiKey = loginav.AccessToken,
                    ApiKeyExpiredAt = loginav.AccessTokenExpiredAt,
                    CountOfAllContents = isc,
                    Name = name,
                    CompletionNotice = completionNotice,
                };
                ret = wkRet;
                if (itemDto != null)
                {
                    ApplyCountInfoTo(ret, itemDto);
                }
            }

            ntt = this.RegisterWithDuplicatedCheck(ret);
            // Only a freshly stored batch gets detail rows. A duplicate is returned with the rows
            // it already has.
            if (object.ReferenceEquals(ntt, ret))
            {
                await InsertDetails(ntt);
            }

            return ntt;
        }

        /// <summary>
        /// Copies the content, folder and misc counts and the total size. The name is replaced by
        /// the root content's name only for Folder batches that have a root.
        /// </summary>
        protected virtual void ApplyCountInfoTo(BatchDownload ret, CountOfItemsDto all)
        {
            ret.CountOfAllContents = all.CountOfContent;
            ret.CountOfAllFolders = all.CountOfFolder;
            ret.CountOfAllMiscs = all.CountOfMisc;
            ret.Size = all.AmountTotal;
            var root = all.RootContent;
            if (root != null)
            {
                if (ret.DownloadTypeAsDownloadType == DownloadType.Folder)
                {
                    ret.Name = root.ContentName;
                }
            }
        }

        private async Task InsertDetails(BatchDownload parent)
        {
            // Content: the CMS is asked for new arrivals of a binary stub carrying the uuid. If
            // nothing comes back, no detail row is stored and the batch keeps its size and name.
            var typ = parent.DownloadTypeAsDownloadType;
            if (typ == DownloadType.Content)
            {
                var nv = new Content()
                {
                    ContentUuid = parent.Uuid,
                    ContentType = ContentType.Binary.Code,
                };
                var cts = await this.Context.CreateCmsInterface().GetNewArrivals(new[] { nv });

                if (cts.Count > 0)
                {
                    var oya = cts[0];
                    var ds2 = new DownloadState(oya)
                    {
                        UserId = parent.UserId,
                        ServerId = parent.ServerId,
                        BatchDownloadId = parent.Id,
                    };
                    this.Context.PersistenceManager.DownloadStateManager.Register(ds2);

                    // The batch takes the stored row's size and the content's name, then is saved
                    // again.
                    parent.Size = ds2.Size;
                    parent.Name = oya.ContentName;
                    this.Context.PersistenceManager.BatchDownloadManager.Update(parent);
                }
            }
            else if (typ == DownloadType.Folder)
            {
                // Folder: the folder is counted with its list of items included.
                var cms = this.Context.CreateCmsInterface();
                // count コンテンツ数取得
                var dto = await cms.GetCountOfItemsDto(new CountOfItemsRequest
                {
                    FolderId = ContentUtil.GetIdInCms(parent.Uuid),
                    IsListIncluded = true,
                });

                // The folder itself becomes a detail row. The folder count is then raised by one
                // to include it, so a folder holding 3 subfolders is stored as 4.
                var dts = new DownloadState(dto.RootContent)
                {
                    UserId = parent.UserId,
                    ServerId = parent.ServerId,
                    BatchDownloadId = parent.Id,
                };
                this.Context.PersistenceManager.DownloadStateManager.Register(dts);
                dto.CountOfFolder = dto.CountOfFolder + 1;

                // 各カウントを更新
                this.ApplyCountInfoTo(parent, dto);
                this.Context.PersistenceManager.BatchDownloadManager.Update(parent);

                // 子になるコンテンツを含めて全てDL対象とする
                this.RegisterChildren(parent, dto);

                var tgt = dto.Folders;
            }
            else if (typ == DownloadType.AllInSite)
            {
                // AllInSite counts from the "root" folder id. Unlike Folder, no row is added for
                // the root and the folder count is not raised.
                var cms = this.Context.CreateCmsInterface();
                // count
                var dto = await cms.GetCountOfItemsDto(new CountOfItemsRequest
                {
                    FolderId = "root",
                    IsListIncluded = true,
                });

                this.ApplyCountInfoTo(parent, dto);
                this.Context.PersistenceManager.BatchDownloadManager.Update(parent);

                this.RegisterChildren(parent, dto, true);

                // 操作ログの記録
                this.Context.PersistenceManager.OperationLogManager.Register(
                        this.CreateOperationLog(parent, UserOperationType.SiteDownloadStart)
                    );
            }
        }

        /// <summary>
        /// Adds one detail row per entry in data.Resources, each tied to the batch's user, server
        /// and id.
        /// </summary>
        private void RegisterChildren(BatchDownload ret, CountOfItemsDto data, bool toppage = false)
        {
            foreach (var c in data.Resources)
            {
                var ds1 = new DownloadState(c)
                {
                    UserId = ret.UserId,
                    ServerId = ret.ServerId,
                    BatchDownloadId = ret.Id,
                };
                this.Context.PersistenceManager.DownloadStateManager.Register(ds1);
            }
        }

        /// <summary>
        /// Builds an operation log with the given code, applies the context's info to it, and then
        /// applies the content's info from c, which is null when no content is passed.
        /// </summary>
        private Persistence.Entity.Log.OperationLog CreateOperationLog(BatchDownload bd, UserOperationType ot, Content c = null)
        {
            var relw = new Persistence.Entity.Log.OperationLog
            {
                OperationCodeAsUserOperationType = ot,
            };
            LogEntityUtil.ApplyContextInfoTo(relw, this.Context);
            relw.ApplyContentInfo(c);
            return relw;
        }

        /// <summary>
        /// A null or empty input returns null. User, server and token come from the context
        /// argument, while the CMS call goes through this logic's own Context.
        /// </summary>
        public async Task<BatchDownload> RegisterUpdating(IBspfContext context, IEnumerable<Content> contents)
        {
            if (contents == null || contents.Count() <= 0)
            {
                return null;
            }
            var cntArr = contents.ToArray();
            // A single content gives its own name; several share the update label.
            var name = (cntArr.Length <= 1 ? cntArr[0].ContentName : ClassificationResources.DownloadType_Update);
            var updates = await this.Context.CreateCmsInterface().GetNewArrivals(cntArr);
            // Count and size come from what the CMS returns, not from the input. For example, if 3
            // contents are passed and 2 come back, the count is 2 and the size is the sum of those
            // two.
            var cnt = updates.Count;
            // コンテンツ
            var ntt2 = new BatchDownload
            {
                DownloadTypeAsDownloadType = DownloadType.Update,
                UserId = context.LoginInfo.UserId,
                ServerId = context.Server.Id,
                DownloadingState = ProcessState.NotStarted.Code,
                ApiKey = context.LoginInfo.AccessToken,
                ApiKeyExpiredAt = context.LoginInfo.AccessTokenExpiredAt,
                CountOfAllContents = cnt,
                Name = name,
                Size = updates.Sum(c => c.SizeForStorage),
            };
            // When a duplicate batch already exists it is returned as it is, keeping the rows it
            // already has; only a newly stored batch gets its detail rows.
            var ntt = this.Context.PersistenceManager.BatchDownloadManager.RegisterWithDuplicatedCheck(ntt2);
            if (!object.ReferenceEquals(ntt, ntt2))
            {
                return ntt;
            }

            // All detail rows are collected first and then stored in one RegisterAll call.
            var details = new List<DownloadState>(cnt);
            foreach (var u in updates)
            {
                var d = new DownloadState(u)
                {
                    UserId = ntt.UserId,
                    ServerId = ntt.ServerId,
                    BatchDownloadId = ntt.Id,
                };
                details.Add(d);
            }

            this.Context.PersistenceManager.DownloadStateManager.RegisterAll(details);
            return ntt;
        }
    }
}
