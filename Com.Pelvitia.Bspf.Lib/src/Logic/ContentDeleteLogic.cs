/*
 * Deletes, file by file, all the content a user got from one server. Folders and other types that
 * are not content are left alone.
 */
using System.Linq;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    /// <summary>
    /// 登録済みコンテンツの削除
    /// </summary>
    public class ContentDeleteLogic : AbsBspfLogic
    {
        public ContentDeleteLogic(IBspfContext context)
            : base(context)
        {
        }

        /// <summary>
        /// ユーザーがサーバーから取得したコンテンツ（フォルダ等は除く）をファイルごとすべて削除する。
        /// </summary>
        public async Task DeleteAll(int userId, int serverId)
        {
            var contents = Context.PersistenceManager.ContentCacheManager.Select(userId, serverId)
                .Where(c => ContentType.IsContent(c.ContentTypeAsContentType))
                .ToArray();
            foreach (var c in contents)
            {
                // Deletes run one after another. A delete that fails ends the loop and leaves the
                // remaining contents in place.
                await Context.ContentFileSystemManager.Delete(c, Context.LoginInfo);
            }
        }
    }
}
