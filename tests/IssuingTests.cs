/*
 * Tests the vendor's side of licensing, both piece by piece and end to end. The pieces are the
 * .sys text from GenerateXMlData, the headered layout that GenerateLicense and
 * GenerateParameterFile wrap around their input, and the job table's save and load. End to end,
 * the XML is encrypted, wrapped and encrypted again, then read back as the same text.
 * CreateFullVersion rewrites a licence into a full or demo one. Each test gets LicenceTestBase's
 * temporary folder, and licences issued into the library's folder are removed before and after it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using SysLicensGeneration;
using Xunit;

namespace SysLicensGeneration.Tests
{
    public class IssuingTests : LicenceTestBase
    {
        [Fact]
        public void GenerateXMlDataWritesTheSysFile()
        {
            CreateXML l_objCreateXML = new CreateXML();
            // The arguments are product, days, version, destination folder and maximum users, as
            // the tags asserted below show.
            string l_strPath = l_objCreateXML.GenerateXMlData("Product", "30", "DEMO", m_strTempDir, "5");

            Assert.Equal(Path.Combine(m_strTempDir, "Product.sys"), l_strPath);
            string l_strText = File.ReadAllText(l_strPath);
            Assert.Contains("<PRODUCT_TITLE>Product</PRODUCT_TITLE><PRODUCT_VERSION>DEMO</PRODUCT_VERSION>"
                            + "<DAYS_TO_USE>30</DAYS_TO_USE>", l_strText);
            Assert.Contains("<MAX_USER_LOGINS>5</MAX_USER_LOGINS>", l_strText);
            // ExpiryDate is StartDate plus the days given, here 30.
            Assert.Equal(l_objCreateXML.StartDate.AddDays(30), l_objCreateXML.ExpiryDate);

            // A period that does not parse as a number makes GenerateXMlData return null and write
            // no file.
            Assert.Null(new CreateXML().GenerateXMlData("Other", "thirty", "DEMO", m_strTempDir, "5"));
            Assert.False(File.Exists(Path.Combine(m_strTempDir, "Other.sys")));
        }

        [Fact]
        public void GenerateLicenseAndParameterFileHideTheInputBehindTheHeader()
        {
            byte[] l_arrInput = RandomNumberGenerator.GetBytes(100);
            string l_strInput = Path.Combine(m_strTempDir, "input.bin");
            File.WriteAllBytes(l_strInput, l_arrInput);

            string l_strLic = new CreateXML().GenerateLicense(l_strInput, m_strTempDir, "Product");
            Assert.Equal(Path.Combine(m_strTempDir, "Product.lic"), l_strLic);
            // The offset and header length come from the generator's own fields, so the check
            // holds whatever values they are set to.
            AssertLayout(File.ReadAllBytes(l_strLic), l_arrInput, CreateXML.f_intPayLoadOffset, CreateXML.f_intRandNum);

            // GenerateParameterFile ignores the input's folder and writes beside the entry
            // assembly, named after it with a .parameter extension. The file is deleted at once
            // because that folder lies outside the temporary folder.
            string l_strParameter = new Parameter().GenerateParameterFile(l_strInput);
            Assembly l_objEntry = Assembly.GetEntryAssembly();
            Assert.Equal(Path.Combine(Path.GetDirectoryName(l_objEntry.Location),
                         Path.GetFileNameWithoutExtension(l_objEntry.Location) + ".parameter"), l_strParameter);
            AssertLayout(File.ReadAllBytes(l_strParameter), l_arrInput, Parameter.f_intPayLoadOffset, Parameter.f_intRandNum);
            File.Delete(l_strParameter);

            string l_strMissing = Path.Combine(m_strTempDir, "missing.bin");
            // A missing input file makes both generators return null rather than throw.
            Assert.Null(new CreateXML().GenerateLicense(l_strMissing, m_strTempDir, "Product"));
            Assert.Null(new Parameter().GenerateParameterFile(l_strMissing));
        }

        /// <summary>
        /// Checks the layout that DecryptLicensFile searches for. The file is the input plus 256
        /// bytes. At an offset of 1 to 15 sits the header length, then a 0, then the input's length
        /// as a four-byte int and another 0, and the input starts right at the header length. For
        /// example, a 100-byte input gives a 356-byte file, and with offset 3, bytes 5 to 8 hold
        /// 100.
        /// </summary>
        private static void AssertLayout(byte[] p_arrFile, byte[] p_arrInput, int p_intOffset, byte p_intHeaderLength)
        {
            Assert.Equal(p_arrInput.Length + 256, p_arrFile.Length);
            Assert.InRange(p_intOffset, 1, 15);
            Assert.Equal(p_intHeaderLength, p_arrFile[p_intOffset]);
            Assert.Equal(0, p_arrFile[p_intOffset + 1]);
            Assert.Equal(p_arrInput.Length, BitConverter.ToInt32(p_arrFile, p_intOffset + 2));
            Assert.Equal(0, p_arrFile[p_intOffset + 6]);
            Assert.Equal(p_arrInput, p_arrFile.Skip(p_intHeaderLength).Take(p_arrInput.Length));
        }

        [Fact]
        public void JobTableGivesBackTheSavedRows()
        {
            // A fresh job table, kept in the folder the base class points XDG_CONFIG_HOME at, has
            // these four columns in this order and no rows.
            DataTable l_objTable = new JobTable().GetJobDetail();
            Assert.Equal(new[] { JobTable.ID, JobTable.START_DATE, JobTable.END_DATE, JobTable.CURRENT_DATE },
                         l_objTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Empty(l_objTable.Rows);

            l_objTable.Rows.Add("job", "start", "end", "now");
            // The row is saved through one instance and read through a new one, so it has to
            // persist between instances.
            new JobTable().SaveJobDetail(l_objTable);

            DataRow l_objRow = Assert.Single(new JobTable().GetJobDetail().Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "job", "start", "end", "now" }, l_objRow.ItemArray);
        }

        [Fact]
        public void LicenceRoundTrip()
        {
            string l_strXml = LicenceXml("MaxUsersAllowed", "7");
            string l_strSbmLic = Issue(l_strXml);

            // The intermediate .lic is gone once the .sbmlic exists, and the product name does not
            // appear in the .sbmlic's bytes, as it would if the XML were stored in the clear.
            Assert.Equal(Path.Combine(f_strLibDir, PRODUCT + ".sbmlic"), l_strSbmLic);
            Assert.False(File.Exists(Path.Combine(f_strLibDir, PRODUCT + ".lic")));
            Assert.DoesNotContain(PRODUCT, Encoding.UTF8.GetString(File.ReadAllBytes(l_strSbmLic)));

            LicenseDetails l_objDetails = new LicenseDetails();
            // After both decryptions and the header's removal, the original XML text comes back
            // exactly.
            Assert.Equal(l_strXml, File.ReadAllText(l_objDetails.GetXMLDetails(l_strSbmLic)));
            Assert.Equal(PRODUCT, l_objDetails.GetProductName(l_strSbmLic));
            // No path is given here, so the value comes from the licence read just above.
            Assert.Equal("7", l_objDetails.GetMaxUsersAllowed());

            byte[] l_arrData = File.ReadAllBytes(l_strSbmLic);
            // Dropping 5 bytes leaves the ciphertext short of a whole number of 16-byte AES
            // blocks, so decryption fails and GetXMLDetails gives null instead of throwing.
            File.WriteAllBytes(l_strSbmLic, l_arrData.Take(l_arrData.Length - 5).ToArray());
            Assert.Null(l_objDetails.GetXMLDetails(l_strSbmLic));
        }

        [Fact]
        public void CreateFullVersionIssuesTheUpgradeInBothForms()
        {
            string l_strGuid = Guid.NewGuid().ToString();
            string l_strDate = DateTime.Now.ToString();
            string l_strSbmLic = Issue(LicenceXml("LicenseGuid", l_strGuid, "InstalledDate", l_strDate,
                                       "ExpiryDate", l_strDate, "LastLuanchedDate", l_strDate), m_strTempDir);
            string l_strDestDir = Directory.CreateDirectory(Path.Combine(m_strTempDir, "out")).FullName;

            LicenseDetails l_objDetails = new LicenseDetails();
            // With the first flag false, the upgrade gets a new GUID, 365 in Period and
            // RemainingDays, and Version FULL. The second and third flags, both true, appear as
            // True in FeatureLock and LicenseType. All three dates are emptied.
            Assert.True(l_objDetails.CreateFullVersion(false, true, true, l_objDetails.GetXMLDetails(l_strSbmLic),
                                                       365, l_strDestDir, out string l_strProduct));
            Assert.Equal(PRODUCT, l_strProduct);
            // The output keeps the product's name, so each upgrade into this folder overwrites the
            // same .sbmlic.
            XmlDocument l_objFull = Read(Path.Combine(l_strDestDir, PRODUCT + ".sbmlic"));
            Assert.NotEqual(l_strGuid, Node(l_objFull, "LicenseGuid"));
            Assert.Equal("365", Node(l_objFull, "Period"));
            Assert.Equal("365", Node(l_objFull, "RemainingDays"));
            Assert.Equal("FULL", Node(l_objFull, "Version"));
            Assert.Equal("True", Node(l_objFull, "FeatureLock"));
            Assert.Equal("True", Node(l_objFull, "LicenseType"));
            Assert.Equal("", Node(l_objFull, "InstalledDate") + Node(l_objFull, "ExpiryDate")
                             + Node(l_objFull, "LastLuanchedDate"));

            l_objDetails = new LicenseDetails();
            // This reads the original licence again. The first flag true gives a DEMO licence, the
            // optional last argument sets MaxUsersAllowed, and with the other two flags false,
            // FeatureLock and LicenseType stay empty.
            Assert.True(l_objDetails.CreateFullVersion(true, false, false, l_objDetails.GetXMLDetails(l_strSbmLic),
                                                       60, l_strDestDir, out l_strProduct, "9"));
            XmlDocument l_objDemo = Read(Path.Combine(l_strDestDir, PRODUCT + ".sbmlic"));
            Assert.Equal("DEMO", Node(l_objDemo, "Version"));
            Assert.Equal("60", Node(l_objDemo, "Period"));
            Assert.Equal("9", Node(l_objDemo, "MaxUsersAllowed"));
            Assert.Equal("", Node(l_objDemo, "FeatureLock") + Node(l_objDemo, "LicenseType"));
        }
    }
}
