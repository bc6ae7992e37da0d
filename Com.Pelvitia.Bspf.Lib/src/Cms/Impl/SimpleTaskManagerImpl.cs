/*
 * Starts two kinds of background work on the thread pool and tracks them in fields guarded by lock
 * (this): a content status update that runs at most once at a time, and a login info update where
 * each new request cancels the previous one. The content run updates statuses through
 * ContentStatusUpdateLogic, then sends a toast notification when ShouldNotifyUpdates finds real
 * content among the results. The login run passes a cancellation token to LoginInfoUpdateLogic and
 * records failures for getException, while IsLoginInfoUpdating reports whether the latest run is
 * still going.
 */
using System.Threading;
using System.Threading.Tasks;
using log4net;
using System;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// 非同期実行を管理するクラス。
    /// </summary>
    public class SimpleTaskManagerImpl : ITaskManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SimpleTagManagerImpl));

        public readonly IBspfContext Context;

        /// <summary>
        /// Volatile so IsLoginInfoUpdating can read the current task without taking the lock.
        /// </summary>
        protected volatile Task TaskContentStatusUpdate;
        protected volatile Task TaskLoginInfoUpdate;
        protected volatile CancellationTokenSource TokenLoginInfoUpdate;       
        private Exception Exception;


        /// <summary>
        /// タスクマネージャ
        /// </summary>
        public SimpleTaskManagerImpl(IBspfContext context)
        {
            Context = context;
        }

        public Task ExecuteContentStatusUpdate()
        {
            // Without a server no update is started, and callers get null instead of a task.
            if (this.Context.Server == null)
            {
                return null;
            }
            lock (this)
            {
                // A second call while a run is in progress gets null, not the running task, so
                // only one content update runs at a time.
                if (this.TaskContentStatusUpdate != null)
                {
                    return null;
                }
                var logic = new ContentStatusUpdateLogic(this.Context);
                return TaskContentStatusUpdate = Task.Run(async () => 
                {
                    try
                    {
                        var contents = await logic.UpdateContentStatus();

                        Logger.Info("Finish content status updating process. " + contents.Count + " contents is updated.");

                        if (ShouldNotifyUpdates(contents))
                        {
                            NotifyUpdates(contents);
                            Logger.Info("Notifying content updating is done.");
                        }
                        else
                        {
                            Logger.Info("No updating contents exist, so notifying process is skipped.");
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        Logger.Info("ContentStatusUpdating has been cancelled.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error has occurred in ExecuteContentStatusUpdate. " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    finally
                    {
                        if (logic != null)
                        {
                            logic.Dispose();
                        }
                        // The task body runs on another thread, so this lock waits until the
                        // starting call has stored the task above; the field is therefore never
                        // cleared before it is set, and once it is cleared a new call can start a
                        // run.
                        lock (this)
                        {
                            TaskContentStatusUpdate = null;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Whether or not the process should notify contents updates.
        /// </summary>
        /// <param name="contents">content list</param>
        /// <returns>true if at least one can notify update or re-arrangement</returns>
        protected virtual bool ShouldNotifyUpdates(IList<Content> contents)
        {
            if (contents == null || contents.Count <= 0)
            {
                return false;
            }
            // True when at least one item passes ContentType.IsContent; a list holding only items
            // of other types gives false and no notification.
            return contents.Where(c => ContentType.IsContent(c.ContentTypeAsContentType)).Count() > 0;
        }

        protected virtual void NotifyUpdates(IList<Content> contents)
        {
            var mgs = new ToastMessageDto
            {
                Title = ControlResources.Label_App_Name,
                Message = MessageResources.Info_Updatable,
            };
            // The toast uses the app name as its title and the updatable message as its body, and
            // is sent as a notification message through the service.
            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_NOTIFICATION, mgs));
        }

        /// <summary>
        /// ログイン情報更新処理を呼び出す。
        /// すでに実行中の場合は、実行中の処理をキャンセルしてから開始する。
        /// </summary>
        /// <param name="data">ログインUI画面から渡された情報</param>
        public Task ExecuteLoginInfoUpdate(BspfCookieDto data)
        {
            lock (this)
            {
                if (TokenLoginInfoUpdate != null)
                {
                    // The previous run is signalled to stop but not awaited, so old and new runs
                    // may overlap for a while; Cancel(true) sets throwOnFirstException, so an
                    // exception from a registered callback propagates at once.
                    TokenLoginInfoUpdate.Cancel(true);
                }
                var tokenSource = new CancellationTokenSource();
                TokenLoginInfoUpdate = tokenSource;
                // Resets the recorded failure for the new request.
                this.Exception = null;

                // The token is also passed to Task.Run, so if it is cancelled before the delegate
                // starts, the task ends as Canceled without running its body.
                return TaskLoginInfoUpdate = Task.Run( async () =>
                    {
                        using (var logic = new LoginInfoUpdateLogic(Context, data))
                        {
                            try
                            {
                                await logic.Update(tokenSource.Token);
                            }
                            catch (OperationCanceledException)
                            {
                                Logger.Info("LoginInfoUpdating has been cancelled.");
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error has occurred in ExecuteLoginInfoUpdate. " + ex.Message + Environment.NewLine + ex.StackTrace);
                                // Cancellation is not recorded here; only other exceptions are
                                // kept for getException.
                                this.Exception = ex;
                            }
                            finally
                            {
                                // Only the task that still owns the current token clears the
                                // fields, so a newer task started in the meantime is kept.
                                lock (this)
                                {
                                    if (TokenLoginInfoUpdate == tokenSource)
                                    {
                                        TaskLoginInfoUpdate = null;
                                        TokenLoginInfoUpdate = null;
                                    }
                                }
                            }
                        }
                    },
                    TokenLoginInfoUpdate.Token
                );
            }
        }

        /// <summary>
        /// ログイン情報更新処理が稼働中かどうかを判定して返す。
        /// </summary>
        public virtual bool IsLoginInfoUpdating
        {
            get
            {
                var task = TaskLoginInfoUpdate;
                if (task == null)
                {
                    return false;
                }
                var status = task.Status;
                // Any other status counts as running, such as WaitingForActivation, which the
                // proxy task from Task.Run with an async delegate shows while it awaits; a null
                // field means no run is tracked.
                return status != TaskStatus.Canceled && status != TaskStatus.Faulted && status != TaskStatus.RanToCompletion;
            }
        }

        /// <summary>
        /// ログイン情報更新処理で発生した例外を返す。
        /// </summary>
        /// <returns></returns>
        public Exception getException()
        {
            return this.Exception;
        }

#region Dispose

        public void Dispose()
        {
            //Singltonなので、何もしない。
        }

#endregion
    }
}
