using System;
using System.IO;
using System.Security.Cryptography;
using Logging;

namespace SysLicensGeneration
{
    /// <summary>
    /// The licence file's encryption: AES with the library's own key, the random IV stored in
    /// front of the data. The XML is encrypted, wrapped by CreateXML.GenerateLicense into a .lic,
    /// and the .lic is encrypted again into the .sbmlic that DecryptLicensFile reads back.
    /// </summary>
    public class SecurityManager
    {
        private static readonly byte[] f_arrKey =
                            Convert.FromBase64String("v3fGmMmw8NJKIktWLWCwKLpZNmQEGLn7rNkcOoqR2mE=");

        /// <summary>
        /// Encrypts the file in place.
        /// </summary>
        public bool EncryptXMLFile(string p_strXMLFilePath)
        {
            try
            {
                File.WriteAllBytes(p_strXMLFilePath, Encrypt(File.ReadAllBytes(p_strXMLFilePath)));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("SecurityManager.EncryptXMLFile", "SysLicensGeneration", ex);
            }
            return false;
        }

        /// <summary>
        /// Encrypts the .lic into a .sbmlic of the same name beside it and removes the .lic.
        /// </summary>
        public string EncryptLicensFile(string p_strLicFilePath)
        {
            try
            {
                string l_strSbmLicPath = Path.ChangeExtension(p_strLicFilePath, ".sbmlic");
                File.WriteAllBytes(l_strSbmLicPath, Encrypt(File.ReadAllBytes(p_strLicFilePath)));
                File.Delete(p_strLicFilePath);
                return l_strSbmLicPath;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("SecurityManager.EncryptLicensFile", "SysLicensGeneration", ex);
            }
            return null;
        }

        /// <summary>
        /// Undoes EncryptLicensFile, GenerateLicense and EncryptXMLFile, and writes the licence as
        /// LicenseInfo.xml in the XMLFiles folder beside the licence. Returns that file's path.
        /// </summary>
        public string DecryptLicensFile(string p_strSbmLicFilePath)
        {
            try
            {
                byte[] l_arrData = Decrypt(File.ReadAllBytes(p_strSbmLicFilePath));
                int l_intPayLoadLength = l_arrData.Length - 256;
                // The header GenerateLicense writes: at an offset of 1 to 15 its length, a 0, the
                // payload's length in four bytes and a 0.
                for (int l_intOffset = 1; l_intOffset < 16; l_intOffset++)
                {
                    int l_intHeaderLength = l_arrData[l_intOffset];
                    if (l_intHeaderLength >= l_intOffset + 7 && 0 == l_arrData[l_intOffset + 1]
                        && 0 == l_arrData[l_intOffset + 6]
                        && BitConverter.ToInt32(l_arrData, l_intOffset + 2) == l_intPayLoadLength)
                    {
                        byte[] l_arrPayLoad = new byte[l_intPayLoadLength];
                        Array.Copy(l_arrData, l_intHeaderLength, l_arrPayLoad, 0, l_intPayLoadLength);
                        string l_strXMLDir = Path.GetDirectoryName(p_strSbmLicFilePath) + @"\XMLFiles\";
                        Directory.CreateDirectory(l_strXMLDir);
                        string l_strXMLPath = Path.Combine(l_strXMLDir, "LicenseInfo.xml");
                        File.WriteAllBytes(l_strXMLPath, Decrypt(l_arrPayLoad));
                        XMLDetails.f_strXMLFilePath = l_strXMLPath;
                        return l_strXMLPath;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("SecurityManager.DecryptLicensFile", "SysLicensGeneration", ex);
            }
            return null;
        }

        private static byte[] Encrypt(byte[] p_arrData)
        {
            using (Aes l_objAes = Aes.Create())
            {
                l_objAes.Key = f_arrKey;
                byte[] l_arrCipher = l_objAes.EncryptCbc(p_arrData, l_objAes.IV);
                byte[] l_arrResult = new byte[l_objAes.IV.Length + l_arrCipher.Length];
                l_objAes.IV.CopyTo(l_arrResult, 0);
                l_arrCipher.CopyTo(l_arrResult, l_objAes.IV.Length);
                return l_arrResult;
            }
        }

        private static byte[] Decrypt(byte[] p_arrData)
        {
            using (Aes l_objAes = Aes.Create())
            {
                l_objAes.Key = f_arrKey;
                return l_objAes.DecryptCbc(p_arrData.AsSpan(16), p_arrData.AsSpan(0, 16));
            }
        }
    }
}
