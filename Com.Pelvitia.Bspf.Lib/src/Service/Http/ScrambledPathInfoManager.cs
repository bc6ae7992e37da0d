using System;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    /// <summary>
    /// Manage Scrambled Path Information 
    /// </summary>
    public class ScrambledPathInfoManager
    {
        /// <summary>
        /// Registering an existing key replaces its entry rather than throwing; 100 is only the
        /// starting capacity.
        /// </summary>
        public readonly Dictionary<string, ScrambledPathInfo> KeyInfoMap = new Dictionary<string, ScrambledPathInfo>(100);

        /// <summary>
        /// Register Origina Path to ScrambledPathinfo Object
        /// </summary>
        /// <param name="info">ScrambledPathInfo object</param>
        public void Register(ScrambledPathInfo info)
        {
            this.KeyInfoMap[info.Key] = info;
        }

        /// <summary>
        /// Gets ScrambledPathInfo having specified key
        /// </summary>
        /// <param name="key">Key string</param>
        /// <returns>ScrambledPathInfo object</returns>
        public ScrambledPathInfo this[string key]
        {
            get
            {
                ScrambledPathInfo ret;
                // Returns null instead of throwing for an unknown key, so callers must check the
                // result.
                if (!this.KeyInfoMap.TryGetValue(key, out ret))
                {
                    return null;
                }
                return ret;
            }

            set
            {
                this.KeyInfoMap[key] = value;
            }
        }

        public bool Unregister(string key)
        {
            return this.KeyInfoMap.Remove(key);
        }
    }
}
