/*
 * Loads tag entities whose names come from a space-separated settings string, either for one user
 * or as shared tags with no user. GetTagListUsual combines both kinds of tags, and LoadTagsByNames
 * does the splitting and the query.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// シンプルなタグ管理のクラス
    /// </summary>
    public class SimpleTagManagerImpl : ITagManager
    {
        public readonly IBspfContext Context;      

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SimpleTagManagerImpl(IBspfContext context)
        {
            Context = context;
        }

        /// <summary>通常のタグ一覧を取得する。
        /// </summary>
        /// <returns></returns>
        public IList<Tag> GetTagListUsual(LoginUserDto li)
        {

            // Without a logged-in user only shared tags are returned; otherwise the user's own
            // tags with the configured names come first in the result, followed by the shared
            // ones.
            IList<Tag> tags = (li == null) ?
                new List<Tag>(0) : LoadTagsByNames(TagsAlwaysString, li.UserId);
            IList<Tag> sharedTags = LoadTagsByNames(TagsAlwaysString);

            List<Tag> list = new List<Tag>(tags.Count + sharedTags.Count);
            list.AddRange(tags);
            list.AddRange(sharedTags);
            return list;

        }

        /// <summary>
        /// 設定されたタグの文字列を返す。
        /// </summary>
        public virtual string TagsAlwaysString
        {
            get
            {
                return this.Context.Settings.TagSetting;
            }
        }

        /// <summary>
        /// 空白区切りのタグ名文字列から、タグリストを取得する。
        /// </summary>
        /// <param name="namesSeparatedBySpace"></param>
        /// <returns></returns>
        public virtual IList<Tag> LoadTagsByNames(string namesSeparatedBySpace, int? userId = null)
        {
            // Null or empty input gives an empty list without touching the DAO.
            if (string.IsNullOrEmpty(namesSeparatedBySpace))
            {
                return new List<Tag>(0);
            }
            // Splitting on single spaces yields empty pieces for repeated spaces; for "news
            // sports news" the pieces are news, empty, sports, news, and the set below keeps just
            // news and sports.
            string[] nameArr = namesSeparatedBySpace.Split(' ');
            HashSet<string> names = new HashSet<string>();
            foreach (string s in nameArr)
            {
                if (!string.IsNullOrWhiteSpace(s.Trim()))
                {
                    names.Add(s);
                }
            }
            {
                List<Tag> list = null;
                {
                    ITagDao tagDao = this.Context.PersistenceManager.SqlHelper.GetTagDao();

                    var q = tagDao.Query().Where(x => names.Contains(x.TagName));
                    // A null userId selects tags whose UserId is null, the shared ones; any value
                    // selects only that user's tags and never shared ones.
                    if (userId == null)
                    {
                        list = q.Where(t => t.UserId == null).ToList();

                    }
                    else
                    {
                        list = q.Where(t => t.UserId == userId.Value).ToList();
                    }

                    return list;
                }
            }
        }

#region Dispose
        public void Dispose()
        {
            //Singltonのため、処理なし。
        }
#endregion
    }
}
