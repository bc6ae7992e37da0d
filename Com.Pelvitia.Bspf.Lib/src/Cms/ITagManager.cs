/*
 * Disposable source of Tag lists, either for a logged-in user or from a space-separated name
 * string.
 */
using System;
using Com.Pelvitia.Bspf.Lib.Dto;
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    public interface ITagManager : IDisposable
    {
        IList<Tag> GetTagListUsual(LoginUserDto li);
        
        IList<Tag> LoadTagsByNames(string namesSeparatedBySpace, int? userId=null);
    }
}
