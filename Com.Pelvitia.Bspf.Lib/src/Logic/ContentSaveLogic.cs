/*
 * Downloads a content archive from the CMS, opens it as a content file system, reads its manifest
 * and saves it locally, returning the stored Content record. The Execute overloads are the main
 * path: they skip the server when IsServerConnectionRequired says so, download with the cached
 * ETag, and pass the archive to SaveAndRegisterContent. SaveContent runs Execute inside a
 * DownloadState that it registers first and then updates through ProcessWithDownloadState. The
 * check methods compare the CMS update time with the local download time to decide whether a new
 * download is needed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Logic {
  public class ContentSaveLogic : AbsCmsSessionLogic {
    /// <summary>
    /// Awaiting Task.Run(FUNC_NULL) gives the null Content result that several methods below
    /// return.
    /// </summary>
    private static readonly Func<Content> FUNC_NULL = new Func<Content>(() => { return null; });

    public ContentSaveLogic(IBspfContext context) : base (context) {}
    public ContentSaveLogic(AbsCmsSessionLogic src) : base(src) {}
    [System.Obsolete("キューが実装されたため、未使用になりました。Execute メソッドを利用してください。")]
    public async Task<Content> SaveContent(string uuid, bool temporaryFlag = false, LoginUserDto login = null) {
      login = login == null ? this.LoginInfo : login;
      var context = this.Context;
      var cm = context.PersistenceManager.ContentCacheManager;
      // Null when this UUID has not been stored for this user and server.
      var c = cm.GetContent(uuid, login, this.Server.Id);

      Content work;
      {
        Content downloaded;
        if (c != null) {
          // With a cached record, the result is non-null only when the CMS reports an update newer
          // than the local download; without one it is the CMS info for the UUID, if any.
          downloaded = await this.CheckContentUpdatedAsContent(c);
        } else {
          downloaded = await this.GetContentInfo(uuid);
        }
        // Only a cached, non-folder content with no newer CMS info returns early, so folder UUIDs
        // are always downloaded again.
        if (c != null &&
            !ContentUtil.IsUuidFolder(uuid) &&
            downloaded == null)
        {
          //no download available
          Logger.Debug("Content '" + uuid + "' is already newest.");
          return c;
        } else {
          work = downloaded;
        }
      }

      var manager = this.Context.PersistenceManager.DownloadStateManager;

      DownloadState ds = null;
      // Temporary and folder requests get no DownloadState, so ds stays null and
      // ProcessWithDownloadState records nothing for them.
      if (!temporaryFlag &&
          !ContentUtil.IsUuidFolder(uuid))
      {
        var dsc = c;
        // With nothing cached, a placeholder is built from the CMS info or, when that is null too,
        // from the UUID alone with the Binary type.
        if (c == null) {
          var ncName = work == null ? uuid : work.ContentName;
          var ncType = work == null ? ContentType.Binary.Code : work.ContentType;
          dsc = new Content {
            ContentName = ncName,
            ContentType = ncType,
            ContentUuid = uuid,
          };
        }
        ds = CreateDownloadState(dsc);
        manager.Register(ds);
      }

      // Task.Run starts Execute before ProcessWithDownloadState receives the task, which then
      // awaits it and records the outcome in ds.
      var rtn = await this.ProcessWithDownloadState(Task.Run(() => 
        this.Execute(uuid, login, c, temporaryFlag)
      )
      , ds, manager);

      return rtn;
    }
    
    public async Task<Content> Execute(string uuid, LoginUserDto login = null, Content dbContent = null, bool temporaryFlag = false) {
      if (! ContentUtil.IsServerConnectionRequired(this.Context, dbContent, true)) {
        return dbContent;
      }

      if (login == null) {
        login = this.LoginInfo;
      }

      // The stored ETag is sent along; a null archive means nothing was downloaded, and dbContent
      // comes back unchanged.
      var archive = await this.CmsInterface.DownloadContent(login, uuid, dbContent == null ? null : dbContent.ETag);
      if (archive == null) {
        return dbContent;
      }

      // The requested UUID is passed on, so the content is stored under it rather than under the
      // manifest's.
      var rtnContent = await this.SaveAndRegisterContent(login, archive, uuid);

      return rtnContent;

    }

    /// <summary>
    /// Fills a missing login and ETag on the caller's argument object itself; the ETag comes from
    /// dbContent only when the argument has none.
    /// </summary>
    public async Task<Content> Execute(ContentDownloadingArgument arg, Content dbContent = null) {
      //////////////////////////////
      // update or new check
      if (! ContentUtil.IsServerConnectionRequired(this.Context, dbContent, true)) {
        return dbContent;
      }

      if (arg.LoginInfo == null)
      {
        arg.LoginInfo = this.LoginInfo;
      }
      if (dbContent != null && string.IsNullOrEmpty(arg.ETag))
      {
        arg.ETag = dbContent.ETag;
      }
      var login = arg.LoginInfo;

      ContentDownloadingResult result = await this.CmsInterface.DownloadContent(arg);
      if (result.Archive == null) {
        return dbContent;
      }
      var archive = result.Archive;

      // No requested UUID is given here, so the storage UUID comes from the manifest.
      var rtn = await this.SaveAndRegisterContent(login, archive);

      return rtn;
    }

    /// <summary>
    /// Returns null when no file system can be created from the archive.
    /// </summary>
    private async Task<Content> SaveAndRegisterContent(LoginUserDto login, FileInfo file, string requestedUuid = null) {
      var fs = await base.Context.ContentFileSystemManager.CreateFileSystem(file, login, this.Server);
      if (fs == null) {
        return null;
      }
      Content rtn = null;
      try {
        var manifest = await fs.CreateManifest();
        var id = manifest.Id;
        // A content requested by its UUID (such as "f-root") is stored under that UUID; one requested
        // otherwise (by code) is stored under the UUID its manifest gives.
        var uuid = requestedUuid ?? ContentUtil.GetUuid(id.ToString(), manifest.ContentType);
        rtn = await base.Context.ContentFileSystemManager.Save(uuid, file, manifest, login, this.Server);
      }finally {
        fs.Dispose();
        if (rtn == null) {
          try {
            file.Delete();
          } catch(Exception e) {
            // A failed delete is only logged, so it cannot replace an exception already leaving
            // the try block.
            Logger.Error(e);
          }
        }
      }

      return rtn;
    }

    [Obsolete]
    public async Task<bool> CheckContentUpdated(Content dbContent) {
      var rtn = await this.CheckContentUpdatedAsContent(dbContent);
      return rtn != null;
    }

    [Obsolete]
    public async Task<Content> CheckContentUpdatedAsContent(Content dbContent) {
      
      if (dbContent == null) {
        return await Task.Run(FUNC_NULL);
      }

      var lastUpdatedOnCms = await this.CmsInterface.GetNewArrivals(new Content[] { dbContent });
      if (lastUpdatedOnCms.Count <= 0) {
        var n = await Task.Run(FUNC_NULL);
        return n;
      }

      Content lastUpdated = lastUpdatedOnCms[0];
      // Null means "not updated": for example, a CMS time of 10:00 with a download at 10:05 gives
      // null, while 10:10 returns lastUpdated. A missing timestamp on either side counts as
      // updated.
      if (
        lastUpdated.LastUpdatedOnCmsAt != null && 
        dbContent.DownloadedAt != null && 
        lastUpdated.LastUpdatedOnCmsAt.Value <= dbContent.DownloadedAt.Value)
      {
        var n = await Task.Run(FUNC_NULL);
        return n;
      }

      return lastUpdated;
    }

    [Obsolete]
    public async Task<Content> UpdateContent(Content c, LoginUserDto login = null) {
      // Null or unsaved records (Id of zero or less) are returned untouched, without contacting
      // the CMS.
      if (c == null || c.Id <= 0) {
        return c;
      }

      var updated = await this.CheckContentUpdated(c);
      if (! updated) {
        return c;
      }

      if (login == null) {
        login = this.LoginInfo;
      }

      var file = await this.CmsInterface.DownloadContent(login, c.ContentUuid, c.ETag);
      if (file == null) {
        return c;
      }

      IContentFileSystem fs = await this.Context.ContentFileSystemManager.CreateFileSystem(file, login, this.Server);

      try {
        if (fs == null) {
          return await Task.Run(FUNC_NULL);
        }
        var manifest = await fs.CreateManifest();
        // Saved under the record's existing UUID, not one taken from the manifest.
        Content newDbContent = await this.Context.ContentFileSystemManager.Save(c.ContentUuid, file, manifest, login, this.Server);

        return newDbContent;
      } finally {
        if (fs != null) {
          fs.Dispose();
        }
      }
    }
    
    public async Task<Content> GetContentInfo(String uuid) {
      if (string.IsNullOrEmpty(uuid))
      {
        return null;
      }

      var dbContent = new Content();
      dbContent.ContentUuid = uuid;
      // The real type is unknown here, so the probe record uses Binary.
      dbContent.ContentType = ContentType.Binary.Code;
      var workArray = await this.CmsInterface.GetNewArrivals(new Content[] { dbContent });
      if (workArray.Count <= 0) {
        return await Task.Run(FUNC_NULL);
      } else {
        return workArray[0];
      }
    }

    /// <summary>
    /// Marks ds as Running, awaits the task, and on failure records a reason before rethrowing: an
    /// IOException whose message contains "JSON Format" becomes ErrorFormat, while every other
    /// exception becomes ErrorIO. Only the last catch logs.
    /// </summary>
    protected async Task<T> ProcessWithDownloadState<T>(Task<T> func, DownloadState ds, IDownloadStateManager manager) {
      try {
        if (ds != null) {
          ds.DownloadingState = ProcessState.Running.Code;
          if (manager != null) {
            manager.Update(ds);
          }
        }
        var rtn = await func;
        return rtn;
      } catch (IOException ioe) {
        if (ds != null) {
          var m = ioe.Message;
          if (m != null && m.Contains("JSON Format")) {
            ds.ResultReasonAsDownloadResult = DownloadResult.ErrorFormat;
          }else{
            ds.ResultReasonAsDownloadResult = DownloadResult.ErrorIO;
          }
          ds.Description = ioe.Message;
        }
        throw ioe;
      } catch (BspfWebException webe) {
        if (ds != null) {
          ds.ResultReasonAsDownloadResult = DownloadResult.ErrorIO;
          ds.Description = webe.Message;
        }
        throw webe;
      } catch (Exception e) {
        if (ds != null) {
          ds.ResultReasonAsDownloadResult = DownloadResult.ErrorIO;
          ds.Description = e.Message;
        }
        Logger.Warn("Unexpected error has occurred in contentSaveLogic." + e.StackTrace);
        throw e;
      }finally{
        // SetupFinished and the manager update run on success and failure alike, so a registered
        // state always ends up updated.
        if (ds != null) {
          ds.SetupFinished();
          if (manager != null) {
            manager.Update(ds);
          }
        }
      }
    }

    /// <summary>
    /// The user comes from the session's LoginInfo, not from any login passed to SaveContent. The
    /// start time is local time, and the end time and progress start empty.
    /// </summary>
    public DownloadState CreateDownloadState(Content src) {
      var rtn = new DownloadState {
        ContentName = src.ContentName,
        ContentType = src.ContentType,
        ContentUuid = src.ContentUuid,
        Description = src.Description,
        DownloadEndedAt = null,
        DownloadProgress = null,
        UserId = LoginInfo.UserId,
        DownloadStartedAt = DateTime.Now,
        DownloadingStateAsProcessState = ProcessState.Running,
        ServerId = this.Server.Id,
        ResultReasonAsDownloadResult = DownloadResult.Running,
      };
      return rtn;
    }

  }

}
