/*
 * Holds the state of a login: the user, the user's per-server setting (the source of the access
 * token) and the tenant's per-server setting. IsLoggedIn is derived from a nonzero user id. The
 * shared InstanceNoLogin uses a placeholder user with id 0.
 */
using System;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// ログイン処理後に保持する情報を表現します
    /// </summary>
    public class LoginUserDto
    {
        /// <summary>
        /// ログインしていないことの情報
        /// </summary>
        public static readonly LoginUserDto InstanceNoLogin;

        /// <summary>
        /// インスタンス生成日時を取得可能
        /// </summary>
        public readonly DateTime CreatedAt;

        /// <summary>
        /// クラスの初期化
        /// </summary>
        static LoginUserDto()
        {
            // Built with no arguments, so it gets the placeholder user with id 0 and IsLoggedIn is
            // false. It is one shared object, so setting its public properties affects every
            // holder.
            InstanceNoLogin = new LoginUserDto();
        }

        /// <summary>
        /// ログインしているユーザの情報
        /// </summary>
        public User User { get; protected set; }

        /// <summary>
        /// ログインしているユーザ on server の情報
        /// </summary>
        public UserServerSetting ServerSetting { get; set; }

        /// <summary>
        /// ポータルへのアクセストークンを取得
        /// </summary>
        public string AccessToken
        {
            get
            {
                // Null when there is no server setting.
                if (this.ServerSetting != null)
                {
                    return this.ServerSetting.ApiKey;
                }

                return null;
            }
        }

        /// <summary>
        /// ポータルに要求するアクセストークンの有効期限を取得
        /// </summary>
        public DateTime AccessTokenExpiredAt
        {
            get
            {
                if (this.ServerSetting != null)
                {
                    return this.ServerSetting.ApiKeyExpiredAt;
                }
                // Without a server setting the expiry is DateTime.MaxValue, so an expiry
                // comparison treats the token as never expiring.
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// テナントの情報を取得
        /// </summary>
        public virtual Tenant Tenant { get { return User?.Tenant; } }

        /// <summary>
        /// ログイン済みのユーザのIDを取得
        /// </summary>
        public virtual int UserId
        {
            get
            {
                // The constructor never leaves User null, but the protected setter could, so the
                // check stays.
                if (User != null)
                {
                    return User.Id;
                }

                return 0;
            }
        }

        /// <summary>
        /// ログイン中かどうかを取得
        /// </summary>
        public virtual bool IsLoggedIn
        {
            // Any nonzero id counts as logged in, independent of IsServerLoggedIn.
            get { return (0 != this.UserId); }
        }

        /// <summary>
        /// サーバへのログイン処理が完了したかどうかを取得 (BSPF-4020-1017 対応 IVer.3.9.0)
        /// サーバとのやりとりを含む全てのログイン処理が完了した時にのみTrue。
        /// </summary>
        public virtual bool IsServerLoggedIn { get; set; }

        /// <summary>
        /// ログインに存在するすべての遷移が完了したかどうかを取得 (BSPF-4020-1017 対応 IVer.3.9.0)
        /// 認証サーバのみをみていていて、ポータルAPIは実行されていない時にもTrue
        /// </summary>
        public virtual bool IsAllLoginProcessFinished { get; set; }

        /// <summary>
        /// テナントのサーバ毎の設定情報を取得
        /// </summary>
        public virtual TenantServerSetting TenantServerSetting { get; set; }

        /// <summary>
        /// クラスの初期化
        /// </summary>
        /// <param name="u"></param>
        /// <param name="us"></param>
        /// <param name="ts"></param>
        public LoginUserDto(User u = null, UserServerSetting us = null, TenantServerSetting ts = null)
        {
            // A null user is replaced by a placeholder with id 0 and empty names, so User and
            // UserId are safe to read on an instance built this way.
            if (u == null)
            {
                u = new User();
                u.Id = 0;
                u.LoginName = string.Empty;
                u.Name = string.Empty;
            }

            this.User = u;
            this.ServerSetting = us;
            this.TenantServerSetting = ts;
            // Fixed at construction; it is not refreshed when properties change later.
            this.CreatedAt = DateTime.Now;
        }
    }
}
