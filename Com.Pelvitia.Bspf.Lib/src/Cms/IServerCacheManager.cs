/*
 * Looks up Server records by ID, UUID or URL and inserts or updates them, and does the same for
 * the UserServerSetting of a user and server pair.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// クラウド情報管理を行うためのインターフェースです。
    /// </summary>
    public interface IServerCacheManager
    {
        Server GetServerById(int sid);
        Server GetServerByUuid(string uuid);

        Server InsertOrUpdate(Server sv);

        Server GetServerByUrl(string url);

        Lib.Persistence.Entity.UserServerSetting GetUserServerSetting(Lib.Persistence.Entity.User u, Lib.Persistence.Entity.Server s);

        UserServerSetting InsertOrUpdate(UserServerSetting uss);
    }
}
