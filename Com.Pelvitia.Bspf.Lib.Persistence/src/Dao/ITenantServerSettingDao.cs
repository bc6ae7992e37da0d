using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-Tenant/Server Settingテーブルから取得する
    /// </summary>
    public interface ITenantServerSettingDao : IAbsBspfDao<TenantServerSetting>
    {
        /// <summary>
        /// テナントIDとサーバーIDからレコードを取得する
        /// </summary>
        /// <param name="tenantId">テナントID</param>
        /// <param name="serverId">サーバーID</param>
        /// <returns>取得したレコード</returns>
        TenantServerSetting GetByTenantAndServer(int tenantId, int serverId);
    }
}
