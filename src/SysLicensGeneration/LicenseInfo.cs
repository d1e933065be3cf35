/*
 * Holds one licence's values as plain settable properties with no logic of its own: the two dates
 * are DateTime, the remaining days an int, and every other value a string.
 */
using System;

namespace SysLicensGeneration
{
    /// <summary>
    /// The licence's values as LicenseDetails reads them from LicenseInfo.xml.
    /// </summary>
    public class LicenseInfo
    {
        public string LicenseGuid { get; set; }
        public string productName { get; set; }
        public string DemoPeriod { get; set; }
        public string Version { get; set; }
        public string machineID { get; set; }
        public string LicenseType { get; set; }
        public DateTime InstalledDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int RemainingDays { get; set; }
    }
}
