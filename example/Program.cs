using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net.Config;
using SysLicensGeneration;

namespace Example
{
    /// <summary>
    /// One run through the library: the vendor issues a demo licence into the program's folder,
    /// the licensed program checks it at launch, the vendor upgrades it to a full licence and the
    /// program checks it again. The library logs to example.log beside the program.
    /// </summary>
    class Program
    {
        private const string PRODUCT = "ExampleProduct";

        static void Main()
        {
            // The library logs through log4net's default repository, configured from App.config.
            XmlConfigurator.Configure();
            string l_strProgramDir = Path.GetDirectoryName(typeof(LicenseDetails).Assembly.Location);
            string l_strSbmLic = Path.Combine(l_strProgramDir, PRODUCT + ".sbmlic");
            File.Delete(l_strSbmLic);

            // The licensed program, with no licence in its folder yet.
            Console.WriteLine("No licence:  " + new LicenseDetails().IsFullVersion());

            // The vendor issues a demo licence of 30 days for five users.
            string l_strXmlPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "LicenseInfo.xml");
            XElement l_objXml = new XElement("LicenseInfo",
                new[] { "LicenseGuid", "ProductName", "Version", "Period", "MaxUsersAllowed", "MachineID",
                        "InstalledDate", "LastLuanchedDate", "RemainingDays", "ExpiryDate", "LicenseType",
                        "FeatureLock" }.Select(n => new XElement(n, "")));
            l_objXml.SetElementValue("LicenseGuid", Guid.NewGuid());
            l_objXml.SetElementValue("ProductName", PRODUCT);
            l_objXml.SetElementValue("Version", "DEMO");
            l_objXml.SetElementValue("Period", 30);
            l_objXml.SetElementValue("MaxUsersAllowed", 5);
            l_objXml.Save(l_strXmlPath);
            SecurityManager l_objSecurityManager = new SecurityManager();
            l_objSecurityManager.EncryptXMLFile(l_strXmlPath);
            string l_strLic = new CreateXML().GenerateLicense(l_strXmlPath, l_strProgramDir, PRODUCT);
            Console.WriteLine("Issued:      " + l_objSecurityManager.EncryptLicensFile(l_strLic));
            Directory.Delete(Path.GetDirectoryName(l_strXmlPath), true);

            // The licensed program at launch.
            LicenseDetails l_objProgram = new LicenseDetails();
            Console.WriteLine("Launch:      " + l_objProgram.IsFullVersion() + ", "
                              + l_objProgram.GetRemainingDayForExpiration() + " days left, installed "
                              + l_objProgram.GetProductInstalledDate());

            // The vendor upgrades the customer's licence to a full one of 365 days for ten users.
            LicenseDetails l_objVendor = new LicenseDetails();
            string l_strProduct;
            bool l_blnUpgraded = l_objVendor.CreateFullVersion(false, false, false, l_objVendor.GetXMLDetails(l_strSbmLic),
                                                               365, l_strProgramDir, out l_strProduct, "10");
            Console.WriteLine("Upgraded:    " + l_blnUpgraded);

            // The licensed program at its next launch.
            l_objProgram = new LicenseDetails();
            Console.WriteLine("Launch:      " + l_objProgram.IsFullVersion() + ", "
                              + l_objProgram.GetRemainingDayForExpiration() + " days left, this machine: "
                              + l_objProgram.CheckHDNumber());
        }
    }
}
