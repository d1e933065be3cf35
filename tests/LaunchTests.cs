/*
 * Calls IsFullVersion as the licensed program does, with a new LicenseDetails for each launch
 * against licences issued into the library's folder. Each test checks the status returned and what
 * a launch writes back into the licence. Two launches in a row show the change the first one
 * makes: a licence with a period of 0 still passes once and is expired on the next launch.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using SysLicensGeneration;
using Xunit;

namespace SysLicensGeneration.Tests
{
    /// <summary>
    /// IsFullVersion as the licensed program calls it at each launch, with the licence in the
    /// library's folder.
    /// </summary>
    public class LaunchTests : LicenceTestBase
    {
        /// <summary>
        /// This is the fixed path IsFullVersion reads, which the base class empties before and
        /// after each test.
        /// </summary>
        private static readonly string f_strSbmLic = Path.Combine(f_strLibDir, PRODUCT + ".sbmlic");

        [Fact]
        public void NoLicenceCannotBeUpdated()
        {
            // With no licence file, the status is UnableToUpdateLicensFile, not InvalidLicense.
            Assert.Equal(LicenseStatus.UnableToUpdateLicensFile, new LicenseDetails().IsFullVersion());
        }

        [Fact]
        public void DemoLicenceWithinItsPeriod()
        {
            Issue(LicenceXml());

            LicenseDetails l_objDetails = new LicenseDetails();
            Assert.Equal(LicenseStatus.DemoVersion, l_objDetails.IsFullVersion());
            Assert.Equal(30, l_objDetails.GetRemainingDayForExpiration());
            // The first launch fills the empty InstalledDate with today and ExpiryDate with today
            // plus the 30-day period. The second launch still sees a demo.
            Assert.Equal(DateTime.Today, l_objDetails.GetProductInstalledDate().Date);
            XmlDocument l_objXmlDoc = Read(f_strSbmLic);
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Node(l_objXmlDoc, "InstalledDate")).Date);
            Assert.Equal(DateTime.Today.AddDays(30), Convert.ToDateTime(Node(l_objXmlDoc, "ExpiryDate")).Date);

            Assert.Equal(LicenseStatus.DemoVersion, new LicenseDetails().IsFullVersion());
        }

        [Fact]
        public void LastLaunchInTheFutureIsInvalid()
        {
            // A last launch one day ahead of the clock makes the licence invalid.
            Issue(LicenceXml("LastLuanchedDate", DateTime.Now.AddDays(1).ToString()));
            Assert.Equal(LicenseStatus.InvalidLicense, new LicenseDetails().IsFullVersion());
        }

        [Fact]
        public void DemoLicenceExpiresAfterItsPeriod()
        {
            string l_strGuid = Guid.NewGuid().ToString();
            Issue(LicenceXml("LicenseGuid", l_strGuid, "Period", "0"));

            Assert.Equal(LicenseStatus.DemoVersion, new LicenseDetails().IsFullVersion());
            // The first launch records the GUID in the job table with start and end both today,
            // since the period is 0. The filter quotes the GUID as a string.
            DataRow[] l_arrRows = new JobTable().GetJobDetail().Select(JobTable.ID + " = '" + l_strGuid + "'");
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Assert.Single(l_arrRows)[JobTable.START_DATE]).Date);
            Assert.Equal(DateTime.Today, Convert.ToDateTime(l_arrRows[0][JobTable.END_DATE]).Date);

            Assert.Equal(LicenseStatus.DemoVersionExpired, new LicenseDetails().IsFullVersion());
        }

        [Fact]
        public void BusinessLicenceIgnoresTheMachineAndExpires()
        {
            // LicenseType True passes even with another machine's ID, and then expires on the
            // second launch like the demo.
            Issue(LicenceXml("Version", "FULL", "Period", "0", "LicenseType", "True", "MachineID", "OTHER"));

            Assert.Equal(LicenseStatus.FullVersion, new LicenseDetails().IsFullVersion());
            Assert.Equal(LicenseStatus.FullVersionExpired, new LicenseDetails().IsFullVersion());
        }

        [Fact]
        public void FullLicenceBindsToThisMachine()
        {
            Issue(LicenceXml("Version", "FULL"));

            LicenseDetails l_objDetails = new LicenseDetails();
            Assert.Equal(LicenseStatus.FullVersion, l_objDetails.IsFullVersion());
            // A FULL licence with an empty MachineID gets this machine's HDDNumber written in at
            // its first launch, so that number must not be empty.
            string l_strMachineID = l_objDetails.HDDNumber();
            Assert.False(string.IsNullOrEmpty(l_strMachineID));
            Assert.Equal(l_strMachineID, Node(Read(f_strSbmLic), "MachineID"));
        }

        [Fact]
        public void FullLicenceOfAnotherMachineIsInvalid()
        {
            Issue(LicenceXml("Version", "FULL", "MachineID", "OTHER"));

            LicenseDetails l_objDetails = new LicenseDetails();
            // A FULL licence holding another machine's ID is invalid, and CheckHDNumber likewise
            // fails on it.
            Assert.Equal(LicenseStatus.InvalidLicense, l_objDetails.IsFullVersion());
            Assert.False(l_objDetails.CheckHDNumber());
        }
    }
}
