/*
 * Declares persistence operations for ContentAssign records looked up by user, optional server or
 * Content. It also covers deletion by id and a step that returns a ContentAssign for a given
 * Content.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// ContentAssignインスタンスのCRUDを行う
    /// </summary>
    public interface IContentAssignManager
    {
        int RemoveAll(int userId);

        bool Remove(ContentAssign c);

        bool RemoveByContent(Content c);

        ContentAssign getByContent(Content c);

        IEnumerable<ContentAssign> Select(int userId, int? serverId = null);

        int DeleteByIds(params int[] ids);

        ContentAssign AssignHost(Content c);

        int GetRemainingQuantity();
    }
}
