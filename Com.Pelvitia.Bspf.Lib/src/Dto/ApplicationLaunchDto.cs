/*
 * Holds the URL to launch and an optional URL to use on failure; HasFailureUrl tells whether the
 * latter is set.
 */
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Cordova.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    public class ApplicationLaunchDto {
        public string UrlOfLaunch {
            get; set;
        }

        public string UrlOfFailure {
            get; set;
        }

        /// <summary>
        /// Whitespace-only counts as absent. The property is virtual so subclasses can override the
        /// test.
        /// </summary>
        public virtual bool HasFailureUrl {
            get { return !string.IsNullOrWhiteSpace(UrlOfFailure); }
        }
    }
}
