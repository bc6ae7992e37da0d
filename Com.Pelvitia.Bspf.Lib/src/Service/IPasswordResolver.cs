/*
 * Maps a file, plus an optional source object, to password bytes.
 */
using System.IO;

namespace Com.Pelvitia.Bspf.Lib.Service
{
    /// <summary>
    /// ファイルパスをもとに復号化パスワードを解決するインターフェース
    /// </summary>
    public interface IPasswordResolver
    {
        byte[] GetPassword(FileInfo file, object src=null);
    }
}
