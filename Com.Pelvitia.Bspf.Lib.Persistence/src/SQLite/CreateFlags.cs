using System;

namespace SQLite
{
    /// <summary>
    /// Values combine bitwise; AllImplicit equals ImplicitPK plus ImplicitIndex, so keep new flags
    /// as distinct powers of two.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None          = 0,
        ImplicitPK    = 1,      // create a primary key for field called 'Id' (Orm.ImplicitPkName)
        ImplicitIndex = 2,      // create an index for fields ending in 'Id' (Orm.ImplicitIndexSuffix)
        AllImplicit   = 3,      // do both above

        AutoIncPK     = 4       // force PK field to be auto inc
    }
}
