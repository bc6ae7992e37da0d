/*
 * Answers the "loadContentsInfo" plugin action by looking up cached content and folder entries by
 * ID and returning them in two separate lists. ExecuteAsync parses the raw argument string and
 * runs CreateResult on a thread-pool task. CreateResult turns each content ID and folder ID into a
 * lookup UUID and fetches them all in one cache query, filtered by the login user's usual tags. It
 * then marks each entry's new flag, pulls the extreme publication dates inward by one day, and
 * sorts entries by whether they are folders.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
  public class ActionLoadContentsInfo : AbsActionProcessor
  {
    public override string Name
    {
      get
      {
        return "loadContentsInfo";
      }
    }

    public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
    {
      BasicActionArgument<ActionLoadContentsInfo.LoadContentsInfoArgument> arg = PluginUtil.ParseCommandOption<ActionLoadContentsInfo.LoadContentsInfoArgument>(args);
      // The cache lookup is synchronous, so it runs inside Task.Run to keep it off the caller's
      // thread; the response echoes the parsed argument.
      return await Task.Run<BasicActionResponse<ActionLoadContentsInfo.LoadContentsInfoResult>>(() => new BasicActionResponse<ActionLoadContentsInfo.LoadContentsInfoResult>(arg)
      {
        Result = this.CreateResult(arg)
      });
    }

    protected virtual ActionLoadContentsInfo.LoadContentsInfoResult CreateResult(BasicActionArgument<ActionLoadContentsInfo.LoadContentsInfoArgument> arg)
    {
      ActionLoadContentsInfo.LoadContentsInfoArgument infoArgument = arg.Argument;
      // A request without an argument body gets a response with a null Result rather than an
      // error.
      if (infoArgument == null)
        return null;
      // Capacity is the combined ID count; either list may be null and then counts as zero, e.g. 3
      // content IDs and no folder IDs gives capacity 3.
      List<string> contentUuids = new List<string>((infoArgument.ContentIds == null ? 0 : infoArgument.ContentIds.Count) + (infoArgument.FolderIds == null ? 0 : infoArgument.FolderIds.Count));
      if (infoArgument.ContentIds != null)
      {
        for (int index = 0; index < infoArgument.ContentIds.Count; ++index)
          contentUuids.Add(ContentUtil.GetUuidOfContent(infoArgument.ContentIds[index]));
      }
      if (infoArgument.FolderIds != null)
      {
        for (int index = 0; index < infoArgument.FolderIds.Count; ++index)
          contentUuids.Add(ContentUtil.GetUuidOfFolder(infoArgument.FolderIds[index]));
      }
      LoginUserDto loginInfo = this.Context.LoginInfo;
      // Content and folder UUIDs go through a single query, and the result may hold both kinds in
      // any order.
      IList<Content> byUuids = this.Context.PersistenceManager.ContentCacheManager.GetByUuids(loginInfo, contentUuids, new ContentOptionCondition()
      {
        TagsIncluded = this.Context.TagManager.GetTagListUsual(loginInfo)
      });
      // Both lists are sized to the full result because any number of entries could turn out to be
      // folders, or none.
      List<Content> contentList = new List<Content>(byUuids.Count);
      List<Content> folderList = new List<Content>(byUuids.Count);
      foreach (Content content in byUuids)
      {
        content.IsNew = ContentUtil.IsNewInPage(content, loginInfo);
        // PublicationBeginAt and PublicationEndAt are read through Value, so each cached entry
        // needs both dates set. A begin date of 0001-01-01, the earliest DateTime date, becomes
        // 0001-01-02.
        if (content.PublicationBeginAt.Value.Year == 1 && content.PublicationBeginAt.Value.Month == 1 && content.PublicationBeginAt.Value.Day == 1)
          content.PublicationBeginAt = content.PublicationBeginAt.Value.AddDays(1.0);
        // An end date of 9999-12-31, the last DateTime date, becomes 9999-12-30.
        if (content.PublicationEndAt.Value.Year == 9999 && content.PublicationEndAt.Value.Month == 12 && content.PublicationEndAt.Value.Day == 31)
          content.PublicationEndAt = content.PublicationEndAt.Value.AddDays(-1.0);
        if (content.IsFolder)
          folderList.Add(content);
        else
          contentList.Add(content);
      }
      return new ActionLoadContentsInfo.LoadContentsInfoResult()
      {
        Contents = contentList,
        Folders = folderList
      };
    }

    [DataContract]
    protected class LoadContentsInfoArgument
    {
      [DataMember(Name = "contentIds")]
      public IList<string> ContentIds { get; set; }

      [DataMember(Name = "folderIds")]
      public IList<string> FolderIds { get; set; }

      [DataMember(Name = "informationIds")]
      public IList<string> InformationIds { get; set; }

      [DataMember(Name = "rssIds")]
      public IList<string> RssIds { get; set; }
    }

    [DataContract]
    protected class LoadContentsInfoResult
    {
      [DataMember(Name = "contents")]
      public IList<Content> Contents { get; set; }

      [DataMember(Name = "folders")]
      public IList<Content> Folders { get; set; }
    }
  }
}
