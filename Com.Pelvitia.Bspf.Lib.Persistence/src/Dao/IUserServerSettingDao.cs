using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-ユーザーごとのサーバー設定を取得する
    /// </summary>
    public interface IUserServerSettingDao : IAbsBspfDao<UserServerSetting>
    {
    }
}
