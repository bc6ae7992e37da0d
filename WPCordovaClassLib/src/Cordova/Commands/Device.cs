namespace WPCordovaClassLib.Cordova.Commands
{
    using Com.Pelvitia.Cordova.Lib;
    using Com.Pelvitia.Cordova.Lib.Commands;
    using System;

    /// <summary>Provide interface for Device API.</summary>
    public class Device : BaseCommand
    {
        /// <summary>Get Device Info.</summary>
        /// <param name="notused">Not used.</param>
        public void getDeviceInfo(string notused)
        {
            // Values are inserted without JSON escaping, so a quote in a machine name would break
            // the result.
            string result = string.Format("\"name\":\"{0}\","
                                        + "\"platform\":\"{1}\","
                                        + "\"uuid\":\"{2}\","
                                        + "\"version\":\"{3}\","
                                        + "\"model\":\"{4}\"", this.name, this.platform, this.uuid, this.version, this.model);
            // The braces are added here because literal braces inside a format string would need
            // escaping.
            result = "{" + result + "}";
            this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, result));
        }

        /// <summary>Gets the model.</summary>
        /// <value>The model.</value>
        public string model
        {
            get { return "Unknown"; }
        }

        /// <summary>Gets the name.</summary>
        /// <value>The name.</value>
        public string name
        {
            get { return Environment.MachineName; }
        }

        /// <summary>Gets the platform.</summary>
        /// <value>The platform.</value>
        public string platform
        {
            get { return Environment.OSVersion.Platform.ToString(); }
        }

        /// <summary>Gets the UUID.</summary>
        /// <value>The UUID.</value>
        public string uuid
        {
            // No identifier is available, so the value is always an empty string.
            get { return string.Empty; }
        }

        /// <summary>Gets the version.</summary>
        /// <value>The version.</value>
        public string version
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }
    }
}
