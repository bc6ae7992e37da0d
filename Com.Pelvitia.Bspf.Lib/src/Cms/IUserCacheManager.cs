/*
 * Manages cached users and tenants: async login by name and password, registering users, looking
 * up or saving tenants and their per-server settings, clearing the cache, and loading a user with
 * its tenant.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// ユーザ情報管理を行うためのインターフェースです。
    /// </summary>
    public interface IUserCacheManager
    {
        Task<User> TryLogin(string loginName, string password);

        void RegisterOrUpdateUser(User user, bool encPasswd=true);

        Tenant GetTenantByUuid(string uuid);

        Tenant RegisterOrUpdateTenant(Persistence.Entity.Tenant currentTenant);

        TenantServerSetting CreateOrUpdateTenantServerSetting(TenantServerSetting ts);

        /// <summary>
        /// When deep is omitted it is true.
        /// </summary>
        TenantServerSetting SelectTenantServerSetting(int tenantId, int serverId, bool deep=true);

        /// <summary>
        /// ユーザキャッシュを完全削除
        /// </summary>
        void CleanupUserCache();

        User GetUserWithTenantById(int userId);
    }
}
