/*
 * Base for logic that talks to the CMS through one interface, carrying login info and server from
 * the context or from another instance. The context constructor always creates its own interface
 * with the context's access token; the copying constructor shares the source's interface unless a
 * new interface or login is supplied. An ownership flag records which case applied, so Dispose
 * only disposes an interface this instance owns.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

using System;

using log4net;

namespace Com.Pelvitia.Bspf.Lib.Logic {
    /// <summary>
    /// CMSの 1つのセッションに相当するで扱いたい処理の単位.
    /// </summary>
    public abstract class AbsCmsSessionLogic : AbsBspfLogic, IDisposable {


        #region Public Properties 

        public ICmsInterface CmsInterface {
            get;
            protected set;
        }

        #endregion

        #region Protected Fields and Properties

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(AbsCmsSessionLogic));

        protected LoginUserDto LoginInfo;

        /// <summary>
        /// False while the interface is borrowed from another instance; decides whether Dispose
        /// disposes it.
        /// </summary>
        private bool ownsCmsInterface;

        protected Server Server {
            get;
            set;
        }

        #endregion


        #region Constructors

        /// <summary>Create an instance with options.
        /// </summary>
        /// <param name="context">context instance</param>
        /// <remarks>newしたときに保存される設定を利用</remarks>
        public AbsCmsSessionLogic(IBspfContext context) : base(context) {
            // Locked so these reads are not interleaved with other code that locks the same
            // context.
            lock (context) {
                CmsInterface = context.CreateCmsInterface();
                ownsCmsInterface = true;
                CmsInterface.AccessToken = context.LoginInfo.AccessToken;
                Server = context.Server;
                LoginInfo = context.LoginInfo;
            }
        }

        /// <summary>
        /// 別のインスタンスからインスタンスを生成し，
        /// オプションがnullでなければそのオプションを参照する．
        /// </summary>
        public AbsCmsSessionLogic(AbsCmsSessionLogic src,
            ICmsInterface cmsIf = null,
            LoginUserDto login = null,
            Server sv = null)
            : base(src.Context) {
            this.CmsInterface = src.CmsInterface;
            // This sets the source's token on the shared source interface, even when a replacement
            // is passed in below.
            this.CmsInterface.AccessToken = src.LoginInfo.AccessToken;
            this.Server = src.Server;
            this.LoginInfo = src.LoginInfo;

            // A supplied interface is used as given; with only a login, a new interface with that
            // login's token is created; with neither, the source's interface stays shared and
            // unowned.
            if (cmsIf != null) {
                this.CmsInterface = cmsIf;
                this.ownsCmsInterface = true;
            } else if (login != null) {
                this.CmsInterface = src.Context.CreateCmsInterface();
                this.CmsInterface.AccessToken = login.AccessToken;
                this.ownsCmsInterface = true;
            }

            if (login != null) {
                this.LoginInfo = login;
            }
            if (sv != null) {
                this.Server = sv;
            }
        }

        #endregion


        #region IDisposable Implementation

        public bool IsDisposed {
            get;
            protected set;
        }

        public virtual void Dispose() {
            try {
                // IsDisposed is set even if disposing the interface throws. An interface shared
                // with the source instance is left for that instance to dispose.
                if (this.ownsCmsInterface) {
                    this.CmsInterface.Dispose();
                }
            } finally {
                this.IsDisposed = true;
            }
        }
        #endregion
    }
}
