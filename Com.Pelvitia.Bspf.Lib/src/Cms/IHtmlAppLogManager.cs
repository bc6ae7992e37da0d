/*
 * Declares the logging-database operations for HtmlAppLog records: registering, counting with
 * optional server and user filters, and fetching an upload batch whose limit defaults to 500. It
 * also covers bulk update, removal and database optimisation.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// HTMLアプリログのロギングDBへのCRUDを担うインターフェース
    /// </summary>
    public interface IHtmlAppLogManager
    {
        void Register(HtmlAppLog log);

        int RemoveAll(int userId);

        bool Remove(HtmlAppLog c);

        void CleanupOnApplicationRestart();

        int Count(int? serverId = null, int? userId = null);

        IEnumerable<HtmlAppLog> SelectForUploaded(int serverId, int limit = 500);

        int UpdateAll(IEnumerable<HtmlAppLog> list);

        void Optimize();
    }
}
