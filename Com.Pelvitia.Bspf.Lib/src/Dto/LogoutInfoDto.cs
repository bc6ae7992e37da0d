/*
 * Captures the token, login name, server origin and API URL from a context at one moment, so later
 * changes to the context are not reflected. Instances are created only through create.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// ログアウトに必要となるログイン情報等を表現
    /// </summary>
    public class LogoutInfoDto
    {
        public string accessToken { get; private set; }

        public string serverOriginName { get; private set; }

        public bool isServerLoggedIn { get; private set; }

        public string apiUrl { get; private set; }

        public string loginName { get; private set; }

        public static LogoutInfoDto create(IBspfContext context)
        {
            return new LogoutInfoDto(context);
        }

        private LogoutInfoDto(IBspfContext context)
        {
            // A null context throws here.
            LoginUserDto dto = context.LoginInfo;
            Server server = context.Server;

            // Without login info, the token and login name stay null and the flag stays false.
            if (dto != null)
            {
                accessToken = dto.AccessToken;
                isServerLoggedIn = dto.IsServerLoggedIn;
                // User is never null on a LoginUserDto built by its constructor.
                loginName = dto.User.LoginName;
            }

            if (server != null)
            {
                serverOriginName = server.Origin;
                apiUrl = server.ApiUrl;
            }
            else
            {
                // Without a server, empty strings are used rather than null, unlike the login
                // fields.
                serverOriginName = "";
                apiUrl = "";
            }
        }
    }
}
