/*
 * Runs a log-sending job through Execute, which logs start and finish around the subclass's
 * ProcessMain. When IsConcurrentRestricted is true, a static map holds one slot per user ID, so a
 * second restricted run for the same user is skipped until the first releases its slot. Errors
 * from ProcessMain are logged, not rethrown.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

using log4net;

namespace Com.Pelvitia.Bspf.Lib.Logic {
    public abstract class AbsLogSendingLogic : AbsCmsSessionLogic {
        /// <summary>
        /// ViewHostLogSendingLogicなどを判別するのに利用するため． 
        /// クラス名が出力される．
        /// </summary>
        public virtual string LogicName {
            get {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// trueの場合，排他処理を行う．  
        /// falseの場合，排他処理を無視する．
        /// デフォルトはfalse．
        /// </summary>
        public virtual bool IsConcurrentRestricted {
            get;set;
        }



        #region abstract Properties

        /// <summary>
        /// <see cref="AbsLogSendingLogic"/>を継承する各ロジックが何もしないのは許されない．
        /// </summary>
        protected abstract Task ProcessMain();

        #endregion


        #region Constructors

        /// <summary>Create an instance with options.
        /// </summary>
        /// <param name="context">context instance</param>
        /// <remarks>newしたときに保存される設定を利用</remarks>
        protected AbsLogSendingLogic(IBspfContext context)
            : base(context) {
        }

        #endregion


        #region Runnning Setting

        /// <summary>
        /// 同一ユーザーの処理が実行中であればfalseを返し，そうでなければ実行中として登録する．
        /// </summary>
        protected virtual bool PrepareForExecuting() {
            // Unrestricted runs neither check nor register a slot, so they can overlap any other
            // run.
            if( ! this.IsConcurrentRestricted) {
                return true;
            }


            // Checking and registering happen under one lock so two runs cannot both claim the
            // same user.
            lock(UserIdExecutingMap){
                var uid = LoginInfo.UserId;
                if(UserIdExecutingMap.ContainsKey(uid)){
                    return false;
                }

                UserIdExecutingMap[uid] = this.LoginInfo.User;

                return true;
            }
        }



        /// <summary>
        /// ログ出力・アップロードエントリポイント. IsConcurrentRestrictedがfalseで
        /// あれば，ログの出力やアップロードで、処理中であるログと処理中でないログが区別されず
        /// 一様に扱われてしまうので、注意すること．
        /// </summary>
        /// <returns>出力した有無</returns>
        public async Task<bool> Execute() {
            string logicName = this.LogicName;
            // Captured once so the finally block releases the same key that was registered.
            var userId = this.LoginInfo.UserId;

            if(!this.PrepareForExecuting()) {
                Logger.Info( "In " + logicName + " process, another process which is the same user's is found, so skip the process. (UserId: " + userId + ")" );
                return false;
            }

            try {
                Logger.Info( "Sending " + logicName + " process has started. (UserId: " + userId + ")" );
                await this.ProcessMain();
            } catch( System.Exception ex ) {
                Logger.Error( "In " + logicName + ", unexpected error has occurred. (UserId: " + userId + ")", ex );
            } finally {
                // Releases the user slot so the next run can start. This happens only for restricted
                // runs, which are the ones that register a slot.
                if( this.IsConcurrentRestricted ) {
                    lock( UserIdExecutingMap ) {
                        UserIdExecutingMap.Remove( userId );
                    }
                }

                Logger.Info( "Sending " + logicName + " process has finished. (UserId: " + userId + ")" );
            }

            return true;
        }
        #endregion

        #region Protected Fields and Properties

        /// <summary>
        /// Static, so each user's slot is shared across every instance and every subclass.
        /// </summary>
        private static readonly Dictionary<int, User> UserIdExecutingMap = new Dictionary<int, User>();

        #endregion
    }
}
