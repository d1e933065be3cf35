// Stand-in for the System.Management package (WMI), which works on Windows alone. It holds only
// what HDDSerialNumber calls and answers its two queries from this machine: Win32_DiskDrive from
// /sys/block, Win32_NetworkAdapterConfiguration from System.Net.NetworkInformation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string m_strQuery;

        public ManagementObjectSearcher(string p_strQuery)
        {
            m_strQuery = p_strQuery;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> l_lstObjects = new List<ManagementObject>();
            // Only the end of the query is matched, so its select list and any where clause are
            // ignored, and any other class gives an empty collection, whereas real WMI evaluates
            // the whole WQL statement.
            if (m_strQuery.EndsWith("Win32_DiskDrive", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string l_strDisk in Directory.GetDirectories("/sys/block"))
                {
                    string l_strName = Path.GetFileName(l_strDisk);
                    if (l_strName.StartsWith("loop") || l_strName.StartsWith("zram")
                        || l_strName.StartsWith("ram") || !Directory.Exists(l_strDisk + "/device"))
                        continue;
                    string l_strSerial = new[] { l_strDisk + "/device/serial", l_strDisk + "/serial" }
                                            .Where(File.Exists).Select(p => File.ReadAllText(p).Trim())
                                            .FirstOrDefault();
                    l_lstObjects.Add(new ManagementObject("SerialNumber", l_strSerial));
                }
            }
            else if (m_strQuery.EndsWith("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
            {
                foreach (NetworkInterface l_objAdapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    bool l_blnIPEnabled = l_objAdapter.OperationalStatus == OperationalStatus.Up
                        && l_objAdapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && l_objAdapter.GetIPProperties().UnicastAddresses.Count > 0;
                    string l_strMac = string.Join(":", l_objAdapter.GetPhysicalAddress().GetAddressBytes()
                                                        .Select(b => b.ToString("X2")));
                    l_lstObjects.Add(new ManagementObject("IPEnabled", l_blnIPEnabled, "MacAddress", l_strMac));
                }
            }
            return new ManagementObjectCollection(l_lstObjects);
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> m_lstObjects;

        internal ManagementObjectCollection(List<ManagementObject> p_lstObjects)
        {
            m_lstObjects = p_lstObjects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return m_lstObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> m_dicProperties = new Dictionary<string, object>();

        /// <summary>
        /// Takes the properties as name, value pairs.
        /// </summary>
        internal ManagementObject(params object[] p_arrNamesAndValues)
        {
            for (int i = 0; i < p_arrNamesAndValues.Length; i += 2)
                m_dicProperties[(string)p_arrNamesAndValues[i]] = p_arrNamesAndValues[i + 1];
        }

        public object this[string p_strPropertyName]
        {
            get { return GetPropertyValue(p_strPropertyName); }
        }

        public object GetPropertyValue(string p_strPropertyName)
        {
            return m_dicProperties[p_strPropertyName];
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        /// <summary>
        /// The path is ignored and the object binds to nothing, unlike the library's
        /// ManagementClass, which stands for the named WMI class.
        /// </summary>
        public ManagementClass(string p_strPath)
        {
        }
    }
}
