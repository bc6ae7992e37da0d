/*
 * Disposable runner for content-status and login-info updates, exposing whether the login update
 * is running and an Exception accessor.
 */
using Com.Pelvitia.Bspf.Lib.Dto;
using System;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// 定期更新処理を行うためのインターフェースです。
    /// </summary>
    public interface ITaskManager : IDisposable
    {
        Task ExecuteContentStatusUpdate();

        Task ExecuteLoginInfoUpdate(BspfCookieDto data);

        bool IsLoginInfoUpdating { get; }

        Exception getException();
    }
}
