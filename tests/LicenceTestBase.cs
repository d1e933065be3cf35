using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SysLicensGeneration;
using Xunit;

// The tests share the library's folder and the job table: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SysLicensGeneration.Tests
{
    /// <summary>
    /// Gives each test a temporary folder, which is also the application-data folder that holds
    /// the job table, and removes the licences it issued into the library's folder.
    /// </summary>
    public abstract class LicenceTestBase : IDisposable
    {
        protected const string PRODUCT = "TestProduct";
        protected static readonly string f_strLibDir =
                            Path.GetDirectoryName(typeof(LicenseDetails).Assembly.Location);
        protected readonly string m_strTempDir =
                            Directory.CreateTempSubdirectory("SysLicensGeneration").FullName;

        protected LicenceTestBase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_strTempDir);
            RemoveLicences();
        }

        public void Dispose()
        {
            RemoveLicences();
            Directory.Delete(m_strTempDir, true);
        }

        private static void RemoveLicences()
        {
            foreach (string l_strFile in Directory.GetFiles(f_strLibDir, "*.sbmlic"))
                File.Delete(l_strFile);
        }

        /// <summary>
        /// A licence XML with the nodes LicenseDetails reads: a new LicenseGuid, a demo of 30
        /// days for five users, the rest empty unless given as name, value pairs.
        /// </summary>
        protected static string LicenceXml(params string[] p_arrNamesAndValues)
        {
            XElement l_objXml = new XElement("LicenseInfo",
                new[] { "LicenseGuid", "ProductName", "Version", "Period", "MaxUsersAllowed", "MachineID",
                        "InstalledDate", "LastLuanchedDate", "RemainingDays", "ExpiryDate", "LicenseType",
                        "FeatureLock" }.Select(n => new XElement(n, "")));
            l_objXml.SetElementValue("LicenseGuid", Guid.NewGuid().ToString());
            l_objXml.SetElementValue("ProductName", PRODUCT);
            l_objXml.SetElementValue("Version", "DEMO");
            l_objXml.SetElementValue("Period", "30");
            l_objXml.SetElementValue("MaxUsersAllowed", "5");
            for (int i = 0; i < p_arrNamesAndValues.Length; i += 2)
                l_objXml.SetElementValue(p_arrNamesAndValues[i], p_arrNamesAndValues[i + 1]);
            return l_objXml.ToString();
        }

        /// <summary>
        /// Issues the licence XML into the folder as the vendor does; gives the .sbmlic's path.
        /// </summary>
        protected string Issue(string p_strXml, string p_strDestDir = null)
        {
            string l_strXmlPath = Path.Combine(m_strTempDir, "LicenseInfo.xml");
            File.WriteAllText(l_strXmlPath, p_strXml);
            SecurityManager l_objSecurityManager = new SecurityManager();
            Assert.True(l_objSecurityManager.EncryptXMLFile(l_strXmlPath));
            string l_strLic = new CreateXML().GenerateLicense(l_strXmlPath, p_strDestDir ?? f_strLibDir, PRODUCT);
            return l_objSecurityManager.EncryptLicensFile(l_strLic);
        }

        /// <summary>
        /// The licence as the vendor reads it back through GetXMLDetails.
        /// </summary>
        protected static XmlDocument Read(string p_strSbmLic)
        {
            XmlDocument l_objXmlDoc = new XmlDocument();
            l_objXmlDoc.Load(new LicenseDetails().GetXMLDetails(p_strSbmLic));
            return l_objXmlDoc;
        }

        protected static string Node(XmlDocument p_objXmlDoc, string p_strName)
        {
            return p_objXmlDoc.SelectSingleNode("/LicenseInfo/" + p_strName).InnerText;
        }
    }
}
