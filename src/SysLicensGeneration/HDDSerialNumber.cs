/*
 * Produces a machine identifier from WMI: the disk drive serial number, or, when that is not
 * available, the MAC address of a network adapter with IP enabled. Failures are logged and lead to
 * the fallback or an empty result.
 */
using System;
using System.Management;
using Logging;

namespace SysLicensGeneration
{
    public class HDDSerialNumber
    {
        public string getSerialNumber()
        {
            string serial = null;

            try
            {
                ManagementObjectSearcher searcher = new
                        ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject wmi_HD in searcher.Get())
                {
                    // The loop keeps overwriting, so with several drives the last one enumerated
                    // wins. A null property makes ToString throw, which ends the loop and goes to
                    // the catch.
                    serial = wmi_HD.GetPropertyValue("SerialNumber").ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("HDDSerialNumber.getSerialNumber",
                                    "ReportGenerator", ex);
            }
            // An empty serial, no drives or a WMI error all fall back to the adapter MAC.
            if (string.IsNullOrEmpty(serial))
                serial = getNetworkAdapter();
            return serial;
        }
        public string getNetworkAdapter()
        {
            string macAddresses = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
                ManagementClass OManagementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    // Only the first IP-enabled adapter in enumeration order is used; later ones
                    // are just disposed. Returns an empty string when no adapter qualifies.
                    if (macAddresses == string.Empty)
                    {
                        if ((bool)mo["IPEnabled"] == true) macAddresses = mo["MacAddress"].ToString();
                    }
                    mo.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("HDDSerialNumber.getNetworkAdapter",
                                                   "ReportGenerator", ex);
            }
            return macAddresses; ;
        }
    }
}
