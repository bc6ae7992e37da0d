using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
#if true
    /// <summary>
    /// ハードウェア関連Utilクラス
    /// </summary>
    class HardwareUtil
    {
        /// <summary>
        /// 機種の取得
        /// </summary>
        public static string GetModel()
        {
            const string HundleName = "Win32_ComputerSystem";

            try
            {
                ManagementClass manageClass = new ManagementClass(HundleName);
                ManagementObjectCollection instances = manageClass.GetInstances();
                foreach (ManagementObject moRecord in instances)
                {
                    PropertyData data = moRecord.Properties["Model"];
                    if (data == null)
                    {
                        return string.Empty;
                    }

                    return ((string)data.Value).Trim();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return string.Empty;
        }

        /// <summary>
        /// S/Nの取得
        /// </summary>
        public static string GetSerialNo()
        {
            const string HundleName = "Win32_BIOS";

            try
            {
                ManagementClass manageClass = new ManagementClass(HundleName);
                ManagementObjectCollection instances = manageClass.GetInstances();
                foreach (ManagementObject moRecord in instances)
                {
                    PropertyData data = moRecord.Properties["SerialNumber"];
                    if (data == null)
                    {
                        return string.Empty;
                    }

                    return (string)data.Value;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return string.Empty;
        }

        /// <summary>
        /// 稼働中のネットワークアダプタのMACアドレスで最初に見つけたものを取得
        /// </summary>
        public static string GetFirstMacAddress()
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up &&
                    adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    adapter.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                {
                    return string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes()
                        .Select(z => z.ToString("X2")).ToArray());
                }
            }

            return string.Empty;
        }
    }
#endif
}
