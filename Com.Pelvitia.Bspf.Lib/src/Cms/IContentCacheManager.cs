using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// This is a local store of Content records. It performs no network fetch: entries are filtered
    /// by login, server and state, and anything that does not match comes back as null.
    /// </summary>
    public interface IContentCacheManager
    {
        /// <summary>
        /// 指定のUUIDに対応するContentを返す。
        /// ユーザログイン状態に応じて、Content情報の有効な状態チェックを
        /// ContentのStateやUser等を使ってを行い、条件に合致しない場合は
        /// nullを返す。
        /// 再取得のオペレーションは行わないため、新しいContentを得る場合は
        /// 上位層でそれなり・の交渉や処理を行うべきである。
        /// </summary>
        /// <param name="contentUuid"></param>
        /// <param name="login"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        Content GetContent(string contentUuid, LoginUserDto login, int? serverId = null);

        /// <summary>
        /// GetContent(string contentUuid, LoginUserDto login, int?)のロ
        /// ーカル内部向けオーバーロード。Userオブジェクトを取得できないケース
        /// があるため、userIdベースでContentを取得するのに使っている。
        /// </summary>
        /// <param name="contentUuid"></param>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        Content GetContent(string contentUuid, int userId, int? serverId = null);

        /// <summary>
        /// 現在管理しているコンテンツの状態をすべて取得する
        /// </summary>
        /// <returns></returns>
        IList<Content> GetContentsBySlag(string slag, LoginUserDto login, int? serverId = null);

        /// <summary>
        /// キー値からContentを返す
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        Content GetByKey(int contentId);

        /// <summary>
        /// キー値からContentを返す
        /// </summary>
        /// <param name="contentCode"></param>
        /// <returns></returns>
        Content GetByCode(string contentCode, LoginUserDto login, int serverId);

        /// <summary>
        /// Contentを新規に登録する
        /// </summary>
        void RegisterOrUpdate(Content content);

        /// <summary>
        /// 指定されたコンテントのタグ割当てを設定する（更新含む）
        /// </summary>
        /// <param name="content"></param>
        /// <param name="list"></param>
        void UpdateTags(Content content, IList<Tag> list);

        /// <summary>
        /// Contentを削除する
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        bool Remove(Content content);

        /// <summary>
        /// Looks up contents by UUID for the given login; the optionConditions further narrow the
        /// result.
        /// </summary>
        IList<Content> GetByUuids(LoginUserDto login, ICollection<string> ids, params ContentOptionCondition[] optionConditions);

        /// <summary>
        /// 登録済み状態のContentリストを返す
        /// </summary>
        /// <param name="loginUserDto"></param>
        /// <param name="srv"></param>
        /// <param name="optionConditions"></param>
        /// <returns></returns>
        IList<Content> GetRegisteredList(LoginUserDto loginUserDto, Server srv, params ContentOptionCondition[] optionConditions);

        /// <summary>
        /// 有効期限切れ状態のContentリストを返す
        /// </summary>
        /// <param name="loginUserDto"></param>
        /// <param name="srv"></param>
        /// <returns></returns>
        IList<Content> GetExpiredList(LoginUserDto loginUserDto = null, Server srv = null);

        /// <summary>
        /// 指定されたサーバー，ユーザのトップページ用のContent情報を返す
        /// </summary>
        /// <param name="server"></param>
        /// <param name="loginUserDto"></param>
        /// <returns>対象のContentは無い場合は，nullを返す</returns>
        Content GetTopPage(Server server, LoginUserDto loginUserDto);

        /// <summary>
        /// サーバが指定されたIDのトップページ要求を受け付けているかどうかを確認する。
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        bool IsAnyTopPageAvailable(Server server);

        /// <summary>
        /// 検索する。
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        IEnumerable<Content> SearchFromAvailable(Content condition = null, LoginUserDto login = null, int? serverId = null);

        /// <summary>
        /// DB内部keyを指定して取得する。
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        IEnumerable<Content> GetByKeys(IEnumerable<int> keys);

        /// <summary>
        /// 指定のUserId/ServerIdをもつ全Contentを問い合わせる
        /// </summary>
        /// <returns></returns>
        IEnumerable<Content> Select(int? userId, int? serverId);

        /// <summary>
        /// 共通リソースを問い合わせる
        /// </summary>
        /// <returns></returns>
        Content GetCommonResource(int serverId);

        /// <summary>
        /// 新着情報リストを問い合わせる
        /// </summary>
        /// <returns></returns>
        Content GetNewArrivalList(int userId, int serverId);

        /// <summary>
        /// メッセージJSONを問い合わせる
        /// </summary>
        /// <returns></returns>
        Content GetMessageJson(int userId, int serverId);
    }
}
