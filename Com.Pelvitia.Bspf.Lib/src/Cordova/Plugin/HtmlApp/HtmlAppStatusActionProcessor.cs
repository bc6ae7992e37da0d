/*
 * Answers the HTML app's "status" action with a snapshot of the client's state. It reports the
 * login and server-login flags from the current login info, the entry assembly's file version, the
 * offline flag, the calling application's content and a description of the operating system.
 * StatusActionResult carries these and nests a PlatformActionResult, whose values are read from
 * Environment when serialized.
 */
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    /// <summary>
    /// HTMLApp のコネクテッド状態取得プロセッサ．
    /// </summary>
    public class HtmlAppStatusActionProcessor : AbsHtmlAppActionProcessor
    {
        [DataContract]
        internal class StatusActionResult
        {
            [DataMember(Name = "isLoggedIn")] public bool IsLoggedIn;
            [DataMember(Name = "isServerLoggedIn")] public bool IsServerLoggedIn;
            [DataMember(Name = "version")] public string Version;
            [DataMember(Name = "isOffline")] public bool IsOffline;
            /// <summary>
            /// Derived from IsOffline. The empty setter only lets the property appear as a data
            /// member, and assigning to it changes nothing.
            /// </summary>
            [DataMember(Name = "isOnline")]
            public bool IsOnline
            {
                get { return !IsOffline; }
                protected set { }
            }
            /// <summary>
            /// Each result gets its own platform object, so callers never need to set it.
            /// </summary>
            [DataMember(Name = "platform")] public PlatformActionResult Platform = new PlatformActionResult();
            /// <summary>
            /// コンテンツ
            /// </summary>
            [DataMember(Name = "content")]
            public Content Content;
        }

        [DataContract]
        internal class PlatformActionResult
        {
            [DataMember(Name = "os")]
            public string Os
            {
                // Read at serialization time, giving for example "Win32NT " followed by the
                // framework's version string.
                get
                {
                    var os = Environment.OSVersion;
                    return os.Platform + " " + os.VersionString;
                }
                // The setter is empty, so the member can be serialized while its value always
                // comes from the environment.
                set { }
            }

            [DataMember(Name = "is64BitOs")]
            public bool Is64BitOs
            {
                get
                {
                    return Environment.Is64BitOperatingSystem;
                }
                set { }
            }
            /// <summary>
            /// A fixed string, not detected from the machine.
            /// </summary>
            [DataMember(Name = "designedFor")] public string DesignedFor = "Windows";
        }

        public override string Name
        {
            get { return "status"; }
        }

        public override bool IsAsync
        {
            get { return false; }
        }

        public override IActionResponse Execute(string callbackId, string args)
        {
            var actionArgument = PluginUtil.ParseCommandOption<object>(args);
            var loginInfo = Context.LoginInfo;
            var userName = loginInfo.User;
            // The version comes from the file version resource of the process's entry executable,
            // not of this library.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            var content = GetContentOfApplication(actionArgument);
            var result = new HtmlAppActionResponse<StatusActionResult>(actionArgument)
            {
                Result = new StatusActionResult()
                {
                    IsLoggedIn = Context.LoginInfo.IsLoggedIn,
                    IsServerLoggedIn = Context.LoginInfo.IsServerLoggedIn,
                    Version = version.FileVersion,
                    IsOffline = Context.IsOffline,
                    Content = content,
                },
            };
            return result;
        }
    }
}
