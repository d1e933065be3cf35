using System;
using System.IO;
using Logging;

namespace SysLicensGeneration
{
    /// <summary>
    /// Gives the licence XML that SecurityManager.DecryptLicensFile wrote last.
    /// </summary>
    public class XMLDetails
    {
        /// <summary>
        /// Set by SecurityManager.DecryptLicensFile each time it writes a LicenseInfo.xml.
        /// </summary>
        internal static string f_strXMLFilePath = null;

        public string ReadXMLData()
        {
            try
            {
                if (File.Exists(f_strXMLFilePath))
                {
                    return f_strXMLFilePath;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("XMLDetails.ReadXMLData", "SysLicensGeneration", ex);
            }
            return null;
        }
    }
}
