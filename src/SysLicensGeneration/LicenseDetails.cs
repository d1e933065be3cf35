/*
 * Reads, refreshes, re-issues and checks an encrypted license file kept beside the executing
 * assembly. The reading methods clear an XMLFiles temp folder, have SecurityManager decrypt the
 * license, get the decrypted XML path from XMLDetails.ReadXMLData, read nodes under /LicenseInfo
 * and clear the folder again. UpdateLicensFile also refreshes the launch-time, install,
 * remaining-day, expiry and machine nodes, then re-encrypts the XML through SecurityManager and
 * CreateXML, filling the shared m_objLicenseInfo that IsFullVersion, ValidateLicenseFile,
 * validateDate and CheckHDNumber then read. The CreateFullVersion overloads turn a decrypted
 * license XML into a new DEMO or FULL license with a fresh GUID in a destination folder.
 * ValidateLicenseFile records each GUID with its start and end dates in a JobTable so later runs
 * are checked against the stored dates.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using Logging;
using System.Data;

namespace SysLicensGeneration
{
    /// <summary>
    /// One LicenseInfo is held between calls; each method that reads a license replaces it with a
    /// new LicenseInfo, so getters such as GetRemainingDayForExpiration return the values of
    /// whichever read ran last on this instance.
    /// </summary>
    public class LicenseDetails
    {
        #region Fields

        /// <summary>
        /// Used as the source name in most LogHelper.WriteException calls.
        /// </summary>
        string m_strClassName = "LicenseDetails";
        /// <summary>
        /// Set by GetMaxUsersAllowed, GetProductName and GetXMLDetails; the CreateFullVersion
        /// overloads encrypt through it without creating one, so one of those methods must run
        /// first on the same instance.
        /// </summary>
        private SecurityManager m_objSecurityManager;
        /// <summary>
        /// Assigned only by GetXMLDetails and kept after that call.
        /// </summary>
        private XMLDetails m_objXMLDetails;
        /// <summary>
        /// Shared license state filled by UpdateLicensFile and read by IsFullVersion,
        /// ValidateLicenseFile, CalCulateRemainingDays, CheckHDNumber and the two getters.
        /// </summary>
        LicenseInfo m_objLicenseInfo = new LicenseInfo();

        #endregion Fields

        #region Methods

        /// <summary>
        /// Method for update license file if notification enabled
        /// </summary>
        public bool UpdateLicensFile(out string p_strMessage)
        {
            // blnRet is first taken from EncryptXMLFile and is later set to true again only after
            // EncryptLicensFile returns a non-empty path; p_strMessage is filled only when the
            // stored last-launch time is not earlier than now, and IsFullVersion treats any
            // message as an invalid license.
            string strDirPath = null;
            string strDcrptedLicensFilePath = null;
            string strDcrptedLicensXMlFilePath = null;
            string strXmlFilePath = null;
            string strNewLicFilePath = null;
            string strLicenFileName = null;
            string strDge = null;
            string licAppPath = null;
            string productName = null;
            SecurityManager objSecurityManager = null;
            XMLDetails objXMLDetails = null;
            p_strMessage = null;
            bool blnRet = false;
            int intRemainingDays = 0;
            // Folder of the executing assembly; both the license search and the XMLFiles temp
            // folder are based on it.
            string strAppName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Built by string concatenation with a backslash, so the path assumes Windows
            // separators.
            string strXMLPath = strAppName + @"\XMLFiles\";

            // Any exception after this point, including reading InnerText of a missing node, is
            // logged and the current blnRet is returned; the finally block clears the temp folder
            // on every exit.
            try
            {
                //deleting the XML files from the kept in installation folder XML files
                DeleteData(strXMLPath);

                // Create directory for decrpted license xml file
                strDirPath = strAppName;

                // check the presence of license file.
                string[] strActiveLicenFileFiles = Directory.GetFiles(strDirPath, "*.sbmlic", SearchOption.TopDirectoryOnly);

                // Exactly one file with the sbmlic extension must sit in the top folder; with zero
                // or several, nothing is read and false is returned.
                if (strActiveLicenFileFiles.Length == 1)//if license file exist in app folder
                {
                    // Fresh object so no values from an earlier call on this instance survive.
                    m_objLicenseInfo = new LicenseInfo();
                    objSecurityManager = new SecurityManager();

                    //decrypt license file
                    strXmlFilePath = objSecurityManager.DecryptLicensFile(strActiveLicenFileFiles[0].ToString());

                    // The decrypt result is only tested for emptiness; the XML actually loaded is
                    // the one ReadXMLData locates.
                    if (!string.IsNullOrEmpty(strXmlFilePath))
                    {
                        objXMLDetails = new XMLDetails();
                        //check the presense of temp file in XMl folder 
                        strDcrptedLicensXMlFilePath = objXMLDetails.ReadXMLData();

                        // When ReadXMLData finds nothing, the whole node-update block is skipped.
                        if (!String.IsNullOrEmpty(strDcrptedLicensXMlFilePath))
                        {
                            XmlDocument objXmlDoc = new XmlDocument();

                            // A load failure is only logged; the empty document then gives null
                            // for every node, and the first unguarded InnerText access below
                            // throws into the outer catch, so false is returned.
                            try
                            {
                                objXmlDoc.Load(strDcrptedLicensXMlFilePath);
                            }
                            catch (Exception exp)
                            {
                                LogHelper.WriteException("UpdateLicenceFile::", "Load XML", exp);
                            }

                            XmlNode nGUID = objXmlDoc.SelectSingleNode("/LicenseInfo/LicenseGuid");
                            if (null != nGUID)
                            {
                                // This GUID later keys the JobTable row looked up in
                                // ValidateLicenseFile.
                                m_objLicenseInfo.LicenseGuid = nGUID.InnerText.ToString();
                            }

                            XmlNode nProductName = objXmlDoc.SelectSingleNode("/LicenseInfo/ProductName");
                            if (null != nProductName)
                            {
                                m_objLicenseInfo.productName = nProductName.InnerText;
                                // The trimmed copy is what gets passed to
                                // CreateXML.GenerateLicense.
                                productName = nProductName.InnerText.Trim();
                            }
                            XmlNode nDemoPeriod = objXmlDoc.SelectSingleNode("/LicenseInfo/Period");
                            if (null != nDemoPeriod)
                            {
                                // Period stays text here and is converted with Convert.ToInt32 and
                                // Convert.ToInt16 further down; non-numeric text throws there.
                                m_objLicenseInfo.DemoPeriod = nDemoPeriod.InnerText;
                            }

                            // Version, MachineID, InstalledDate, LastLuanchedDate, RemainingDays
                            // and ExpiryDate are read below without null checks, so the XML must
                            // contain each of these nodes.
                            XmlNode nVersion = objXmlDoc.SelectSingleNode("/LicenseInfo/Version");
                            XmlNode nMachineID = objXmlDoc.SelectSingleNode("/LicenseInfo/MachineID");
                            XmlNode nInstalledDate = objXmlDoc.SelectSingleNode("/LicenseInfo/InstalledDate");
                            XmlNode nLastLuanchedDate = objXmlDoc.SelectSingleNode("/LicenseInfo/LastLuanchedDate");
                            XmlNode nLicenseType = objXmlDoc.SelectSingleNode("/LicenseInfo/LicenseType");

                            // LicenseType is the only optional node in this group; CheckHDNumber
                            // treats the text "True" as a business license.
                            if (nLicenseType != null && !string.IsNullOrEmpty(nLicenseType.InnerText))
                            {
                                m_objLicenseInfo.LicenseType = nLicenseType.InnerText.ToString();
                            }

                            // Clock check: a stored last-launch time at or after now means the
                            // system clock is behind the previous run.
                            if (!string.IsNullOrEmpty(nLastLuanchedDate.InnerText))
                            {
                                // Parsed with the current culture; it is also written with
                                // DateTime.Now.ToString() in the current culture, so the round
                                // trip depends on the culture staying the same.
                                DateTime dtLastLuanchedDate = Convert.ToDateTime(nLastLuanchedDate.InnerText);

                                // Example: stored 10:00 today and now 09:30, so the message is set
                                // and IsFullVersion later reports InvalidLicense.
                                if (dtLastLuanchedDate >= DateTime.Now)
                                {
                                    // Version is filled here because IsFullVersion reads it even
                                    // when this run reports a clock change.
                                    m_objLicenseInfo.Version = nVersion.InnerText;

                                    p_strMessage = "The system clock setting has been changed, please reset the clock to original setting.";

                                    // The stored time is still moved to now, so a later launch
                                    // after the clock has moved past this time passes the check.
                                    nLastLuanchedDate.InnerText = DateTime.Now.ToString();
                                }
                                else
                                {
                                    nLastLuanchedDate.InnerText = DateTime.Now.ToString();
                                }
                            }
                            else
                            {
                                // First launch: an empty value is initialised to now.
                                nLastLuanchedDate.InnerText = DateTime.Now.ToString();
                            }

                            // With an install date present, remaining days are recomputed but
                            // never allowed to rise above the stored count.
                            if (!string.IsNullOrEmpty(nInstalledDate.InnerText))
                            {
                                m_objLicenseInfo.InstalledDate = Convert.ToDateTime(nInstalledDate.InnerText);

                                XmlNode nRemainingDays = objXmlDoc.SelectSingleNode("/LicenseInfo/RemainingDays");
                                // An empty RemainingDays here leaves the cached count untouched
                                // and intRemainingDays at 0.
                                if (!string.IsNullOrEmpty(nRemainingDays.InnerText))
                                {
                                    int intxmaldays = Convert.ToInt32(nRemainingDays.InnerText);
                                    // Convert.ToInt32 on a double rounds to the nearest whole
                                    // number, so 2.6 elapsed days counts as 3.
                                    int intCalDays = Convert.ToInt32((DateTime.Now - m_objLicenseInfo.InstalledDate).TotalDays);
                                    // Example: Period 30 and installed 10 days ago gives 30 - 10 =
                                    // 20.
                                    intRemainingDays = Convert.ToInt32(m_objLicenseInfo.DemoPeriod) - intCalDays;
                                    // Example: stored 18 and computed 20 (clock moved back) keeps
                                    // 18; computed 15 stores 15, so the count can only fall.
                                    if (intRemainingDays <= (intxmaldays))
                                    {
                                        nRemainingDays.InnerText = intRemainingDays.ToString();
                                        m_objLicenseInfo.RemainingDays = intRemainingDays;
                                    }
                                    else
                                    {
                                        m_objLicenseInfo.RemainingDays = intxmaldays;
                                        intRemainingDays = intxmaldays;
                                    }
                                }
                            }
                            else
                            {
                                // No install date yet: this run becomes the installation time in
                                // both the object and the XML.
                                m_objLicenseInfo.InstalledDate = DateTime.Now;
                                nInstalledDate.InnerText = DateTime.Now.ToString();

                                XmlNode nRemainingDays = objXmlDoc.SelectSingleNode("/LicenseInfo/RemainingDays");
                                if (string.IsNullOrEmpty(nRemainingDays.InnerText))
                                {
                                    // Right after installation the elapsed days are 0, so
                                    // remaining days equal the full period, e.g. 30.
                                    int intCalDays = Convert.ToInt32((DateTime.Now - m_objLicenseInfo.InstalledDate).TotalDays);
                                    intRemainingDays = Convert.ToInt32(m_objLicenseInfo.DemoPeriod) - intCalDays;

                                    nRemainingDays.InnerText = intRemainingDays.ToString();
                                    m_objLicenseInfo.RemainingDays = intRemainingDays;
                                }
                                else
                                {
                                    // An existing count is kept as is, such as the period written
                                    // into RemainingDays by CreateFullVersion.
                                    m_objLicenseInfo.RemainingDays = Convert.ToInt32(nRemainingDays.InnerText);
                                }
                            }

                            // Expiry is fixed only the first time it is empty, as now plus Period
                            // days.
                            XmlNode expDate = objXmlDoc.SelectSingleNode("/LicenseInfo/ExpiryDate");
                            if (!string.IsNullOrEmpty(expDate.InnerText))
                            {
                                m_objLicenseInfo.ExpiryDate = Convert.ToDateTime(expDate.InnerText);
                            }
                            else
                            {
                                // Convert.ToInt16 limits Period to 32767 days; a larger value
                                // throws OverflowException into the outer catch.
                                TimeSpan tsSpan = new TimeSpan(Convert.ToInt16(m_objLicenseInfo.DemoPeriod), 0, 0, 0);
                                m_objLicenseInfo.ExpiryDate = DateTime.Now.Add(tsSpan);
                                expDate.InnerText = m_objLicenseInfo.ExpiryDate.ToString();
                            }

                            // MachineID is bound on first run to the disk serial from HDDNumber,
                            // and CheckHDNumber compares against it afterwards.
                            if (!string.IsNullOrEmpty(nMachineID.InnerText))
                            {
                                m_objLicenseInfo.machineID = nMachineID.InnerText;
                            }
                            else
                            {
                                //get Hard disk number
                                strLicenFileName = HDDNumber();

                                // With no serial available MachineID stays empty, so binding is
                                // tried again on the next run.
                                if (!string.IsNullOrEmpty(strLicenFileName))
                                {
                                    m_objLicenseInfo.machineID = strLicenFileName.Trim();
                                    nMachineID.InnerText = m_objLicenseInfo.machineID;
                                }
                            }

                            // Version drives the DEMO and FULL branches in IsFullVersion.
                            if (!string.IsNullOrEmpty(nVersion.InnerText))
                            {
                                m_objLicenseInfo.Version = nVersion.InnerText;
                            }

                            // write Installed date to xml file
                            strDcrptedLicensFilePath = Path.Combine(strXMLPath, "LicenseInfo.xml");

                            // Written into the temp folder as LicenseInfo.xml, the path that
                            // EncryptXMLFile and GenerateLicense take next.
                            objXmlDoc.Save(strDcrptedLicensFilePath);
                        }

                        //lic file should be encrypted
                        blnRet = objSecurityManager.EncryptXMLFile(strDcrptedLicensFilePath);

                        // Order matters: the XML is encrypted, CreateXML builds the new license
                        // from it next to the assembly, then EncryptLicensFile encrypts that
                        // result.
                        if (blnRet)
                        {
                            CreateXML objCreateXMLFile = new CreateXML();

                            //path of lic file to be created.// 
                            licAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                            //get the new lic file.
                            strNewLicFilePath = objCreateXMLFile.GenerateLicense(strDcrptedLicensFilePath, licAppPath, productName);

                            // encrpt the new license file.
                            strDge = objSecurityManager.EncryptLicensFile(strNewLicFilePath);

                            // A non-empty path from EncryptLicensFile marks the re-issued license
                            // as written.
                            if (!string.IsNullOrEmpty(strDge))
                            {
                                blnRet = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "LicenseFile::", exp);
            }
            finally
            {
                // Runs on success and failure, removing the decrypted XML left in XMLFiles;
                // DeleteData logs rather than throws if it cannot.
                DeleteData(strXMLPath);
            }

            return blnRet;
        }
        internal string GetMaxUsersAllowed()
        {
            // Same find-decrypt-read path as UpdateLicensFile but read-only; it also replaces
            // m_objLicenseInfo and m_objSecurityManager as a side effect.
            string strDirPath = null;
            string strDcrptedLicensXMlFilePath = null;
            string strXmlFilePath = null;
            XMLDetails objXMLDetails = null;
            // Returned whenever MaxUsersAllowed is not read: no single license file, failed
            // decryption, no XML found, or a missing node.
            string maxUsers = "test";
            string strAppName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string strXMLPath = strAppName + @"\XMLFiles\";
            string strActiveLicenFileFiles = "";

            try
            {
                //deleting the XML files from the kept in installation folder XML files
                DeleteData(strXMLPath);

                // Create directory for decrpted license xml file
                strDirPath = strAppName;

                // check the presence of license file.
                string[] licFiles = Directory.GetFiles(strDirPath, "*.sbmlic", SearchOption.TopDirectoryOnly);

                // Exactly one license file is required, as in UpdateLicensFile.
                if (licFiles.Length == 1)//if license file exist in app folder
                {
                    //get the lic file name from licfile
                    strActiveLicenFileFiles = licFiles[0];

                    if (!string.IsNullOrEmpty(strActiveLicenFileFiles))
                    {
                        m_objLicenseInfo = new LicenseInfo();
                        m_objSecurityManager = new SecurityManager();

                        //decrypt license file
                        strXmlFilePath = m_objSecurityManager.DecryptLicensFile(strActiveLicenFileFiles);

                        if (!string.IsNullOrEmpty(strXmlFilePath))
                        {
                            objXMLDetails = new XMLDetails();
                            //check the presense of temp file in XMl folder 
                            strDcrptedLicensXMlFilePath = objXMLDetails.ReadXMLData();

                            if (!string.IsNullOrEmpty(strDcrptedLicensXMlFilePath))
                            {
                                XmlDocument objXmlDoc = new XmlDocument();

                                try
                                {
                                    objXmlDoc.Load(strDcrptedLicensXMlFilePath);
                                }
                                catch (Exception exp)
                                {
                                    // After a failed load the document is empty, the node lookup
                                    // gives null and the default value is returned.
                                    LogHelper.WriteException("UpdateLicenceFile::", "Load XML", exp);
                                }

                                XmlNode nMaxUsers = objXmlDoc.SelectSingleNode("/LicenseInfo/MaxUsersAllowed");
                                if (null != nMaxUsers)
                                {
                                    m_objLicenseInfo.productName = nMaxUsers.InnerText;
                                    maxUsers = nMaxUsers.InnerText.Trim();
                                }
                            }
                        }
                    }
                }
                // Cleanup runs only on the non-exception path; DeleteData already catches its own
                // errors.
                try { DeleteData(strXMLPath); }
                catch { }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "GetMaxUsersAllowed::", exp);
            }

            return maxUsers;
        }
        internal string GetProductName(string p_LicFileName)
        {
            // Decrypts the license path given by the caller instead of searching the app folder,
            // and returns the trimmed ProductName or null; the temp folder is still XMLFiles
            // beside the assembly.
            string strDcrptedLicensXMlFilePath = null;
            string strXmlFilePath = null;
            XMLDetails objXMLDetails = null;
            string productName = null;
            string strAppName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string strXMLPath = strAppName + @"\XMLFiles\";
            try
            {
                //deleting the XML files from the kept in installation folder XML files
                DeleteData(strXMLPath);

                // A null or empty path returns null without decrypting anything.
                if (!string.IsNullOrEmpty(p_LicFileName))//if license file is given
                {
                    m_objLicenseInfo = new LicenseInfo();
                    m_objSecurityManager = new SecurityManager();

                    //decrypt license file
                    strXmlFilePath = m_objSecurityManager.DecryptLicensFile(p_LicFileName);

                    if (!string.IsNullOrEmpty(strXmlFilePath))
                    {
                        objXMLDetails = new XMLDetails();
                        //check the presense of temp file in XMl folder 
                        strDcrptedLicensXMlFilePath = objXMLDetails.ReadXMLData();

                        if (!string.IsNullOrEmpty(strDcrptedLicensXMlFilePath))
                        {
                            XmlDocument objXmlDoc = new XmlDocument();

                            try
                            {
                                objXmlDoc.Load(strDcrptedLicensXMlFilePath);
                            }
                            catch (Exception exp)
                            {
                                LogHelper.WriteException("UpdateLicenceFile::", "Load XML", exp);
                            }

                            XmlNode nProductName = objXmlDoc.SelectSingleNode("/LicenseInfo/ProductName");
                            if (null != nProductName)
                            {
                                m_objLicenseInfo.productName = nProductName.InnerText;
                                productName = nProductName.InnerText.Trim();
                            }
                        }
                    }
                }
                // This cleanup is skipped when an exception is thrown before it.
                DeleteData(strXMLPath);
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "GetProductName::", exp);
            }

            return productName;
        }
        /// <summary>
        /// method for deleting the specified directory/files
        /// </summary>
        /// <param name="m_strDirPath">directory/file path str</param>
        private static void DeleteData(string m_strDirPath)
        {
            // A missing folder is a no-op; files are deleted one by one with per-file logging,
            // then the folder is removed recursively, and any failure is logged instead of thrown
            // so callers can call it before and after their work.
            string[] strXMLFiles = null;

            try
            {
                if (Directory.Exists(m_strDirPath))
                {
                    strXMLFiles = Directory.GetFiles(m_strDirPath);

                    for (int intFiles = 0; intFiles < strXMLFiles.Length; intFiles++)
                    {
                        try
                        {
                            File.Delete(strXMLFiles[intFiles]);
                        }
                        catch (Exception exp)
                        {
                            LogHelper.WriteException("SysLicensGeneration", "DeleteDirectory::", exp);
                        }
                    }
                    // The recursive delete also removes subfolders, which the file loop does not
                    // touch.
                    Directory.Delete(m_strDirPath, true);
                    LogHelper.LogInformation("DeleteData:: Deleted TEMP path/files");
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException("SysLicensGeneration", "DeleteData::", exp);
            }
        }

        /// <summary>
        /// method for getting xml datails as string
        /// </summary>
        /// <param name="p_strSourcesLicenseFilePath">xml file path</param>
        /// <returns></returns>
        public string GetXMLDetails(string p_strSourcesLicenseFilePath)
        {
            // Decrypts the given license and returns the decrypted XML path from ReadXMLData
            // without deleting it, so a caller can hand that path to CreateFullVersion.
            string strDcrptedLicensXMlFilePath = null;
            string strDirPath = null;
            string strXmlFilePath = null;
            strDirPath = Path.GetDirectoryName(p_strSourcesLicenseFilePath);

            // Unlike the other readers, the XMLFiles folder cleared here sits beside the source
            // license, not the assembly.
            string strXMLPath = strDirPath + @"\XMLFiles\";

            try
            {
                DeleteData(strXMLPath);

                m_objLicenseInfo = new LicenseInfo();
                // Left set after the call; CreateFullVersion encrypts through this object.
                m_objSecurityManager = new SecurityManager();

                strXmlFilePath = m_objSecurityManager.DecryptLicensFile(p_strSourcesLicenseFilePath);

                if (!string.IsNullOrEmpty(strXmlFilePath))
                {
                    m_objXMLDetails = new XMLDetails();

                    strDcrptedLicensXMlFilePath = m_objXMLDetails.ReadXMLData();
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "GetXMLDetails::", exp);
            }

            // Null when decryption fails, ReadXMLData finds nothing, or an exception is logged.
            return strDcrptedLicensXMlFilePath;
        }

        /// <summary>
        /// Method for create full version license file
        /// </summary>
        public bool CreateFullVersion(bool f_blnExtendedDemo, bool f_blnUnLimitedPeriodFullVer, bool f_blnBusinessLicense, string p_strDcrptedLicensXMlFilePath, int p_intLicenPeriod, string p_strDestPath, out string p_ProductName)
        {
            // Returns true only when EncryptLicensFile gives a non-empty path; the rewritten XML
            // clears the install, expiry and last-launch dates so UpdateLicensFile treats the next
            // launch as a new installation.
            string file = null;
            string licFile = null;
            string productName = null;
            bool success = false;
            p_ProductName = null;

            // Folder of the decrypted XML; it is the output folder and is deleted in finally
            // together with everything in it, including the input file. A null path yields null
            // here, nothing is done and false is returned.
            string strXMLFilePath = Path.GetDirectoryName(p_strDcrptedLicensXMlFilePath);

            try
            {
                m_objLicenseInfo = new LicenseInfo();

                if (!string.IsNullOrEmpty(p_strDcrptedLicensXMlFilePath))
                {
                    XmlDocument objXmlDoc = new XmlDocument();

                    try
                    {
                        objXmlDoc.Load(p_strDcrptedLicensXMlFilePath);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.WriteException("CreateFullVersion", "Load XML", exp);
                    }

                    // Update GUID
                    XmlNode guId = objXmlDoc.SelectSingleNode("/LicenseInfo/LicenseGuid");
                    if (null != guId)
                    {
                        // A new GUID makes ValidateLicenseFile see an unknown license and insert a
                        // fresh date row instead of reusing the old one.
                        Guid guid = Guid.NewGuid();
                        guId.InnerText = guid.ToString();
                    }

                    // Update Product Name
                    XmlNode nProductName = objXmlDoc.SelectSingleNode("/LicenseInfo/ProductName");
                    if (nProductName != null && !string.IsNullOrEmpty(nProductName.InnerText))
                    {
                        m_objLicenseInfo.productName = nProductName.InnerText;
                        productName = nProductName.InnerText.Trim();
                        p_ProductName = productName;
                    }

                    //Update Period
                    XmlNode nPeriod = objXmlDoc.SelectSingleNode("/LicenseInfo/Period");
                    if (null != nPeriod)
                    {
                        // Period and RemainingDays both take p_intLicenPeriod; absent nodes are
                        // skipped without error.
                        m_objLicenseInfo.DemoPeriod = p_intLicenPeriod.ToString();
                        nPeriod.InnerText = p_intLicenPeriod.ToString();
                    }

                    // Update Installed Date -- to null
                    XmlNode nInstalledDate = objXmlDoc.SelectSingleNode("/LicenseInfo/InstalledDate");
                    if (null != nInstalledDate)
                    {
                        // Cleared dates are refilled by UpdateLicensFile on the first launch with
                        // the new license.
                        nInstalledDate.InnerText = string.Empty;
                    }

                    // Update Remaining Days
                    XmlNode nRemainingDays = objXmlDoc.SelectSingleNode("/LicenseInfo/RemainingDays");
                    if (null != nRemainingDays)
                    {
                        nRemainingDays.InnerText = p_intLicenPeriod.ToString();
                    }

                    // Update Expiry Date - to null
                    XmlNode nExpDate = objXmlDoc.SelectSingleNode("/LicenseInfo/ExpiryDate");
                    if (null != nExpDate)
                    {
                        nExpDate.InnerText = string.Empty;
                    }

                    // Update Version
                    XmlNode nVersion = objXmlDoc.SelectSingleNode("/LicenseInfo/Version");
                    if (null != nVersion)
                    {
                        // An extended demo stays DEMO; every other call makes the license FULL.
                        if (f_blnExtendedDemo)
                        {
                            m_objLicenseInfo.Version = "DEMO";
                            nVersion.InnerText = "DEMO";
                        }
                        else
                        {
                            m_objLicenseInfo.Version = "FULL";
                            nVersion.InnerText = "FULL";
                        }
                    }

                    // Update Feature Lock
                    if (f_blnUnLimitedPeriodFullVer)
                    {
                        // FeatureLock is only ever set to "True"; when the flag is false any
                        // existing value is left unchanged.
                        XmlNode nFeatureLock = objXmlDoc.SelectSingleNode("/LicenseInfo/FeatureLock");
                        if (null != nFeatureLock)
                        {
                            nFeatureLock.InnerText = "True";
                        }
                    }

                    // Marks a business license, for which CheckHDNumber skips the disk serial
                    // comparison.
                    if (f_blnBusinessLicense)
                    {
                        XmlNode nLicenseType = objXmlDoc.SelectSingleNode("/LicenseInfo/LicenseType");
                        if (null != nLicenseType)
                        {
                            nLicenseType.InnerText = "True";
                        }
                    }

                    // Update LastLaunchedDate - to null
                    XmlNode nLaunchedDate = objXmlDoc.SelectSingleNode("/LicenseInfo/LastLuanchedDate");
                    if (null != nLaunchedDate)
                    {
                        nLaunchedDate.InnerText = string.Empty;
                    }

                    // Saved as LicenseInfo.xml in the same folder; if the input has that name it
                    // is overwritten.
                    file = Path.Combine(strXMLFilePath, "LicenseInfo.xml");

                    if (!System.IO.Directory.Exists(strXMLFilePath))
                        System.IO.Directory.CreateDirectory(strXMLFilePath);

                    objXmlDoc.Save(file);

                    //lic file should be encrypted
                    bool bRet = m_objSecurityManager.EncryptXMLFile(file);

                    // m_objSecurityManager must have been set earlier, e.g. by GetXMLDetails on
                    // this instance; otherwise the NullReferenceException is caught and false is
                    // returned.
                    if (bRet)
                    {
                        CreateXML objCreateXML = new CreateXML();

                        // GenerateLicense writes the new license into p_strDestPath.
                        licFile = objCreateXML.GenerateLicense(file, p_strDestPath, productName);

                        licFile = m_objSecurityManager.EncryptLicensFile(licFile);
                        if (!string.IsNullOrEmpty(licFile))
                        {
                            success = true;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "LicenseFile::", exp);
            }
            finally
            {
                // Removes the whole folder that held the decrypted XML, whatever the outcome.
                DeleteData(strXMLFilePath);
            }
            return success;
        }
        public bool CreateFullVersion(bool f_blnExtendedDemo, bool f_blnUnLimitedPeriodFullVer, bool f_blnBusinessLicense, string p_strDcrptedLicensXMlFilePath, int p_intLicenPeriod, string p_strDestPath, out string p_ProductName,string m_MaxUsersAllowed)
        {
            // Same steps as the other overload, plus m_MaxUsersAllowed is written into the
            // MaxUsersAllowed node that GetMaxUsersAllowed reads back.
            string file = null;
            string licFile = null;
            string productName = null;
            bool success = false;
            p_ProductName = null;

            string strXMLFilePath = Path.GetDirectoryName(p_strDcrptedLicensXMlFilePath);

            try
            {
                m_objLicenseInfo = new LicenseInfo();

                if (!string.IsNullOrEmpty(p_strDcrptedLicensXMlFilePath))
                {
                    XmlDocument objXmlDoc = new XmlDocument();

                    try
                    {
                        objXmlDoc.Load(p_strDcrptedLicensXMlFilePath);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.WriteException("CreateFullVersion", "Load XML", exp);
                    }

                    // Update GUID
                    XmlNode guId = objXmlDoc.SelectSingleNode("/LicenseInfo/LicenseGuid");
                    if (null != guId)
                    {
                        Guid guid = Guid.NewGuid();
                        guId.InnerText = guid.ToString();
                    }

                    // Update Product Name
                    XmlNode nProductName = objXmlDoc.SelectSingleNode("/LicenseInfo/ProductName");
                    if (nProductName != null && !string.IsNullOrEmpty(nProductName.InnerText))
                    {
                        m_objLicenseInfo.productName = nProductName.InnerText;
                        productName = nProductName.InnerText.Trim();
                        p_ProductName = productName;
                    }

                    //Update Period
                    XmlNode nPeriod = objXmlDoc.SelectSingleNode("/LicenseInfo/Period");
                    if (null != nPeriod)
                    {
                        m_objLicenseInfo.DemoPeriod = p_intLicenPeriod.ToString();
                        nPeriod.InnerText = p_intLicenPeriod.ToString();
                    }

                    // Update Installed Date -- to null
                    XmlNode nInstalledDate = objXmlDoc.SelectSingleNode("/LicenseInfo/InstalledDate");
                    if (null != nInstalledDate)
                    {
                        nInstalledDate.InnerText = string.Empty;
                    }

                    // Update Remaining Days
                    XmlNode nRemainingDays = objXmlDoc.SelectSingleNode("/LicenseInfo/RemainingDays");
                    if (null != nRemainingDays)
                    {
                        nRemainingDays.InnerText = p_intLicenPeriod.ToString();
                    }

                    // Update Expiry Date - to null
                    XmlNode nExpDate = objXmlDoc.SelectSingleNode("/LicenseInfo/ExpiryDate");
                    if (null != nExpDate)
                    {
                        nExpDate.InnerText = string.Empty;
                    }

                    // Update Version
                    XmlNode nVersion = objXmlDoc.SelectSingleNode("/LicenseInfo/Version");
                    if (null != nVersion)
                    {
                        if (f_blnExtendedDemo)
                        {
                            m_objLicenseInfo.Version = "DEMO";
                            nVersion.InnerText = "DEMO";
                        }
                        else
                        {
                            m_objLicenseInfo.Version = "FULL";
                            nVersion.InnerText = "FULL";
                        }
                    }

                    // Update Feature Lock
                    if (f_blnUnLimitedPeriodFullVer)
                    {
                        XmlNode nFeatureLock = objXmlDoc.SelectSingleNode("/LicenseInfo/FeatureLock");
                        if (null != nFeatureLock)
                        {
                            nFeatureLock.InnerText = "True";
                        }
                    }

                    if (f_blnBusinessLicense)
                    {
                        XmlNode nLicenseType = objXmlDoc.SelectSingleNode("/LicenseInfo/LicenseType");
                        if (null != nLicenseType)
                        {
                            nLicenseType.InnerText = "True";
                        }
                    }

                    // Update LastLaunchedDate - to null
                    XmlNode nLaunchedDate = objXmlDoc.SelectSingleNode("/LicenseInfo/LastLuanchedDate");
                    if (null != nLaunchedDate)
                    {
                        nLaunchedDate.InnerText = string.Empty;
                    }

                    // Update no of users allowed
                    XmlNode nMaxUsers = objXmlDoc.SelectSingleNode("/LicenseInfo/MaxUsersAllowed");
                    // Skipped when the template XML has no MaxUsersAllowed node.
                    if (null != nMaxUsers)
                    {
                        nMaxUsers.InnerText = m_MaxUsersAllowed;
                    }

                    file = Path.Combine(strXMLFilePath, "LicenseInfo.xml");

                    if (!System.IO.Directory.Exists(strXMLFilePath))
                        System.IO.Directory.CreateDirectory(strXMLFilePath);

                    objXmlDoc.Save(file);

                    //lic file should be encrypted
                    bool bRet = m_objSecurityManager.EncryptXMLFile(file);

                    if (bRet)
                    {
                        CreateXML objCreateXML = new CreateXML();

                        licFile = objCreateXML.GenerateLicense(file, p_strDestPath, productName);

                        licFile = m_objSecurityManager.EncryptLicensFile(licFile);
                        if (!string.IsNullOrEmpty(licFile))
                        {
                            success = true;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "LicenseFile::", exp);
            }
            finally
            {
                DeleteData(strXMLFilePath);
            }
            return success;
        }

        /// <summary>
        /// Method for return the Hard disk Number
        /// </summary>
        public string HDDNumber()
        {
            // Null when HDDSerialNumber throws; callers treat null or empty as no serial
            // available.
            string strHDDNumber = null;

            try
            {
                HDDSerialNumber hDDSerialNumber = new HDDSerialNumber();
                strHDDNumber = hDDSerialNumber.getSerialNumber();
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "HDDNumber---", exp);
            }

            return strHDDNumber;
        }

        /// <summary>
        /// method for get reaming days for license expiration
        /// </summary>
        /// <returns></returns>
        public int GetRemainingDayForExpiration()
        {
            // Reports the count cached by the last UpdateLicensFile or CalCulateRemainingDays;
            // negative counts come back as 0, e.g. -3 gives 0.
            int intRemainingDays = 0;

            try
            {
                if ((m_objLicenseInfo.InstalledDate != null) && (m_objLicenseInfo.InstalledDate.ToString() != string.Empty))
                {
                    if (m_objLicenseInfo.RemainingDays >= 0)
                    {
                        intRemainingDays = m_objLicenseInfo.RemainingDays;
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException("SysLicensGeneration", "LicenseInfo::", exp);
            }

            return intRemainingDays;
        }

        /// <summary>
        /// method for get product installed date
        /// </summary>
        /// <returns></returns>
        public DateTime GetProductInstalledDate()
        {
            // Returns the install date cached by the last UpdateLicensFile on this instance.
            DateTime dtInstallDate = DateTime.Now;

            try
            {
                if ((m_objLicenseInfo.InstalledDate != null) && (m_objLicenseInfo.InstalledDate.ToString() != string.Empty))
                {
                    dtInstallDate = m_objLicenseInfo.InstalledDate;
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException("SysLicensGeneration", "LicenseInfo::", exp);
            }

            return dtInstallDate;

        }

        public LicenseStatus IsFullVersion()
        {
            // UpdateLicensFile runs first so m_objLicenseInfo is current before
            // ValidateLicenseFile checks the JobTable; the branches are tested in order and the
            // first match wins, so a clock message outranks everything and an update failure
            // outranks the version checks.
            string str = null;
            bool licupdate = UpdateLicensFile(out str);
            LicenseStatus LicStatus = ValidateLicenseFile();

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    LicStatus = LicenseStatus.InvalidLicense;
                }
                else if (!licupdate && string.IsNullOrEmpty(str))
                {
                    LicStatus = LicenseStatus.UnableToUpdateLicensFile;
                }
                else if (LicenseStatus.ValidLicense == LicStatus && m_objLicenseInfo.Version.ToUpper() == "DEMO")
                {
                    LicStatus = LicenseStatus.DemoVersion;
                }
                else if (LicenseStatus.ValidLicense == LicStatus && m_objLicenseInfo.Version.ToUpper() == "FULL")
                {
                    // Example: a valid FULL license copied to a machine with another disk serial
                    // becomes InvalidLicense unless LicenseType is "True".
                    if (!CheckHDNumber())
                    {
                        LicStatus = LicenseStatus.InvalidLicense;
                    }
                    else
                        LicStatus = LicenseStatus.FullVersion;
                }
                else if (LicenseStatus.LicenseExpired == LicStatus && m_objLicenseInfo.Version.ToUpper() == "DEMO")
                {
                    LicStatus = LicenseStatus.DemoVersionExpired;
                }
                else if (LicenseStatus.LicenseExpired == LicStatus && m_objLicenseInfo.Version.ToUpper() == "FULL")
                {
                    LicStatus = LicenseStatus.FullVersionExpired;
                }
                else if (!CheckHDNumber())
                {
                    LicStatus = LicenseStatus.InvalidLicense;
                }
            }
            catch (Exception exp)
            {
                // An exception here, such as from a null Version, leaves the status as set so far.
                LogHelper.WriteException("SysLicensGeneration", "IsFullVersion::", exp);
            }

            return LicStatus;

        }

        private LicenseStatus ValidateLicenseFile()
        {
            // Returns ValidLicense unless a stored JobTable row for the GUID yields another result
            // from validateDate; the first sighting of a GUID stores its dates and returns
            // ValidLicense.
            LicenseStatus licStatus = LicenseStatus.ValidLicense;
            string guId = null;
            JobTable jt = new JobTable();
            DataTable dt = null;
            DateTime installedDate = DateTime.Now;
            DateTime expiryDate = DateTime.Now;

            try
            {
                // Without a GUID from UpdateLicensFile no lookup happens and ValidLicense is
                // returned.
                if ((null != m_objLicenseInfo.LicenseGuid) &&
                    (m_objLicenseInfo.InstalledDate != null) && (m_objLicenseInfo.ExpiryDate != null))
                {
                    guId = m_objLicenseInfo.LicenseGuid;
                    dt = jt.GetJobDetail();
                    // Apostrophes are doubled so a GUID containing one does not break the
                    // DataTable filter expression.
                    DataRow[] rowToUpdate = dt.Select(JobTable.ID + " ='" + guId.Replace("'", "''") + "'");
                    if (rowToUpdate.Length > 0)
                    {
                        // If several rows match, the last row's result is the one kept.
                        foreach (DataRow row in rowToUpdate)
                        {
                            object[] objRow = row.ItemArray;
                            // Start and end dates are read by position 1 and 2, so the JobTable
                            // column order must match START_DATE and END_DATE.
                            installedDate = Convert.ToDateTime(objRow[1]);
                            expiryDate = Convert.ToDateTime(objRow[2]);
                            licStatus = validateDate(installedDate, expiryDate);
                        }
                    }
                    else
                    {
                        // Dates from the license are stored on first sight, so later runs compare
                        // against this stored window rather than the file's current dates.
                        DataRow newRow = dt.NewRow();
                        newRow[JobTable.ID] = guId;
                        newRow[JobTable.START_DATE] = m_objLicenseInfo.InstalledDate;
                        newRow[JobTable.END_DATE] = m_objLicenseInfo.ExpiryDate;
                        dt.Rows.Add(newRow);
                        jt.SaveJobDetail(dt);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "ValidateLicenseFile::", exp);
            }

            return licStatus;

        }

        private LicenseStatus validateDate(DateTime p_dtInstalledDate, DateTime expiryDate)
        {
            try
            {
                // Cases: now strictly between install and expiry, or equal to both, lets the
                // remaining-day count decide; after both gives LicenseExpired; before both gives
                // InvalidLicense; any other combination falls through to ValidLicense.
                DateTime currentDate = DateTime.Now;
                int intMonth = DateTime.Compare(currentDate, p_dtInstalledDate);
                int intExpMonth = DateTime.Compare(currentDate, expiryDate);
                int intRemainingDays = 0;
                // Example: installed 10 days ago, expiring in 20, Period 30 and a positive cached
                // count gives 20 remaining days, so ValidLicense.
                if (intMonth > 0 && intExpMonth < 0)
                {
                    intRemainingDays = CalCulateRemainingDays(p_dtInstalledDate);
                    if (intRemainingDays > 0)
                    {
                        return LicenseStatus.ValidLicense;
                    }
                    else
                    {
                        return LicenseStatus.LicenseExpired;
                    }

                }
                // Equality to the tick is needed for both dates here.
                if (intMonth == 0 && intExpMonth == 0)
                {
                    intRemainingDays = CalCulateRemainingDays(p_dtInstalledDate);
                    if (intRemainingDays > 0)
                    {
                        return LicenseStatus.ValidLicense;
                    }
                    else
                    {
                        return LicenseStatus.LicenseExpired;
                    }
                }
                else if (intMonth > 0 && intExpMonth > 0)
                {
                    intRemainingDays = CalCulateRemainingDays(p_dtInstalledDate);
                    // The call still updates the cached RemainingDays before the expired result is
                    // returned.
                    return LicenseStatus.LicenseExpired;
                }
                else if (intMonth < 0 && intExpMonth < 0)
                {
                    intRemainingDays = CalCulateRemainingDays(p_dtInstalledDate);
                    // Now earlier than the stored install date means the clock is behind the
                    // installation time.
                    return LicenseStatus.InvalidLicense;
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "validateDate::", exp);
            }
            // Returned for combinations not listed above and after a logged exception.
            return LicenseStatus.ValidLicense;
        }
        private int CalCulateRemainingDays(DateTime P_InstalledDate)
        {
            //calculate an ideal remaining day count based on the current environment's time
            int intRemainingDays = 0;
            // Period minus days elapsed since P_InstalledDate is stored and returned only while
            // the cached count is positive; otherwise 0 is stored and returned. Example: Period
            // 30, installed 31 days ago, cached 2 gives -1, which validateDate treats as expired.
            try
            {

                int intCalDays = Convert.ToInt32((DateTime.Now - P_InstalledDate).TotalDays);
                int iRemainingDays = Convert.ToInt32(m_objLicenseInfo.DemoPeriod) - intCalDays;

                // Once the cached count reaches 0 it stays 0, even if the clock is moved back
                // later.
                if (m_objLicenseInfo.RemainingDays > 0)
                {
                    m_objLicenseInfo.RemainingDays = iRemainingDays;
                    intRemainingDays = iRemainingDays;
                }
                else
                {
                    m_objLicenseInfo.RemainingDays = 0;
                    iRemainingDays = 0;
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException(m_strClassName, "CalCulateRemainingDays::", exp);
            }
            return intRemainingDays;
        }
        public bool CheckHDNumber()
        {
            // True for a business license, or when the trimmed disk serial equals the stored
            // machineID; false when no serial is available, they differ, or an exception is
            // logged.
            bool blnRet = false;
            string HDNumber = null;
            try
            {
                //Busines Licence then ignor HD number.
                if (m_objLicenseInfo.LicenseType == "True")
                {
                    // Business licenses skip the disk comparison entirely.
                    blnRet = true;
                    return blnRet;
                }

                HDNumber = HDDNumber();
                if (!string.IsNullOrEmpty(HDNumber))
                {
                    // machineID was stored trimmed by UpdateLicensFile, so both sides are trimmed;
                    // the comparison is exact and case-sensitive.
                    if (m_objLicenseInfo.machineID == HDNumber.Trim())
                        blnRet = true;
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteException("SysLicensGeneration", "IsFullVersion--", exp);
            }

            return blnRet;
        }

        #endregion Methods

    }
}
