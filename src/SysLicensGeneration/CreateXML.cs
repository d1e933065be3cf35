/*
 * Builds demo license files. GenerateXMlData writes a product description as a run of XML elements
 * to a .sys file and records start and expiry dates on the instance. GenerateLicense wraps an
 * already encrypted file between 256 cryptographically random bytes, split into a header and a
 * trailer, and writes the result as a .lic file. The header stores the position of its own length
 * marker and the wrapped file's length, so the payload can be located again. Failures are logged
 * through LogHelper instead of thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Logging;

namespace SysLicensGeneration
{
    public class CreateXML
    {
        public string m_strMachineID;
        public string m_strProdctName;
        public string m_strDestPath;
        public DateTime m_strInstalledDate;
        public DateTime m_strExpiredDate;
        public int m_intDemoLimit;
        public int m_intRemaningExpiryday;
        /// <summary>
        /// These are static, so every instance sees the values from the latest GenerateLicense
        /// call. The offset is 1 to 15 and the length is 22 to 255.
        /// </summary>
        public static int f_intPayLoadOffset = 0;
        public static byte f_intRandNum = 0;
        public DateTime StartDate
        {
            get { return m_strInstalledDate; }
            set { m_strInstalledDate = value; }
        }
        public DateTime ExpiryDate
        {
            get { return m_strExpiredDate; }
            set { m_strExpiredDate = value; }
        }
        public int RemainingExpiryday
        {
            get { return m_intRemaningExpiryday; }
            set { m_intRemaningExpiryday = value; }
        }
        /// <summary>
        /// Writes to &lt;destination&gt;\&lt;product&gt;.sys, creating the folder if needed and
        /// overwriting any existing file. On failure the method returns null if the path was not
        /// yet assigned, otherwise the last path assigned.
        /// </summary>
        public string GenerateXMlData(string p_strProductName, string p_DemoLimit,
                                        string p_strProductVer, string p_strDestinationPath, string m_MaxUsers)
        {
            string strfilepath = null;
            string strXML = null;
            string strmachineId = "";
            string strVersion = p_strProductVer;
            try
            {
                Guid uniqueID = Guid.NewGuid();
                TimeSpan tsSpan;
                StreamWriter writer;
                bool bAppend = false;
                // StartDate and ExpiryDate are set on this instance before the file is written, so
                // they hold the new values even if writing then fails.
                StartDate = DateTime.Now;
                // DemoLimit must parse as Int16, or Convert throws and the catch below returns
                // null with no file written. For example, "30" gives an expiry 30 days after now.
                tsSpan = new TimeSpan(Convert.ToInt16(p_DemoLimit), 0, 0, 0);
                ExpiryDate = StartDate.Add(tsSpan);
                // The elements follow one another with no enclosing root element, values are
                // inserted as given, and MachineId is always empty.
                strXML = "<SYS_ID>" + uniqueID
                        + "</SYS_ID>" + "<PRODUCT_TITLE>" + p_strProductName + "</PRODUCT_TITLE>"
                        + "<PRODUCT_VERSION>" + strVersion + "</PRODUCT_VERSION>" + "<DAYS_TO_USE>"
                        + p_DemoLimit + "</DAYS_TO_USE>" + "<MachineId>" + strmachineId
                        + "</MachineId>" + "<MAX_USER_LOGINS>" + m_MaxUsers + "</MAX_USER_LOGINS>";
                strfilepath = p_strDestinationPath;
                if (!Directory.Exists(strfilepath))
                    Directory.CreateDirectory(strfilepath);
                // For example, product "Demo" with destination "D:\lic" gives "D:\lic\Demo.sys".
                strfilepath = Path.Combine(strfilepath, p_strProductName + ".sys");
                writer = new StreamWriter(strfilepath, bAppend);
                writer.WriteLine(strXML);
                writer.Close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("CreateXML.GenerateXMlData", "QuataRen DataBase", ex);
            }
            return strfilepath;
        }
        /// <summary>
        /// Output layout, with offset k (1 to 15) and header length n (22 to 255): random bytes 0
        /// to k-1, then n, then 0, then the 4 bytes of the input file's length, then 0, then random
        /// bytes up to n. After that comes the whole input file, then the remaining 256-n random
        /// bytes. Byte 0 is the first random byte, so k can be recomputed from it.
        /// </summary>
        public string GenerateLicense(string p_EncreptedFilePath, string p_strDestLicPath, 
                                        string p_ProductName)
        {
            string l_strLicPath = null;
            // Called before the try. One 256-byte buffer supplies both the offset and all the
            // padding.
            byte[] l_arrRandom = GenrateRandom();
            byte[] l_arrRandomBytes = null;
            byte[] l_arrEncreptedByte = null;
            try
            {
                if (null != l_arrRandom)
                {
                    // GenrateRandom never returns a first byte divisible by 16, so at least one
                    // random byte always comes before the marker.
                    f_intPayLoadOffset = l_arrRandom[0] % 16;
                    f_intRandNum = SelectRangeRandomNum();
                    l_arrRandomBytes = new byte[f_intRandNum];
                    int l_Pos = 0;
                    for (int i = 0; i < f_intPayLoadOffset; i++, l_Pos++)
                    {
                        l_arrRandomBytes[l_Pos] = l_arrRandom[i];
                    }
                    l_arrRandomBytes[l_Pos++] = f_intRandNum;
                    l_arrRandomBytes[l_Pos++] = 0;
                    byte[] l_FileLength = new byte[4];
                    if (File.Exists(p_EncreptedFilePath))
                    {
                        l_arrEncreptedByte = File.ReadAllBytes(p_EncreptedFilePath);
                        Int32 FileLength = l_arrEncreptedByte.Length;
                        // BitConverter uses the machine's byte order. On a little-endian machine a
                        // length of 300 gives 2C 01 00 00.
                        l_FileLength = BitConverter.GetBytes(FileLength);
                    }
                    if (l_FileLength != null)
                    {
                        for (int i = 0; i < l_FileLength.Length; i++)
                        {
                            l_arrRandomBytes[l_Pos++] = l_FileLength[i];
                        }
                        l_arrRandomBytes[l_Pos++] = 0;
                        // Reads the random buffer at the same index as the header position, so
                        // buffer bytes k to k+6 are skipped. Example with k = 5 and n = 40: bytes
                        // 5 to 11 hold the marker, separators and length, and bytes 12 to 39 come
                        // from buffer indexes 12 to 39.
                        for (int i = l_Pos; i < f_intRandNum; i++)
                        {
                            l_arrRandomBytes[l_Pos++] = l_arrRandom[i];
                        }
                    }
                    // The trailer holds buffer bytes n to 255; with n = 40 it is 216 bytes long.
                    byte[] l_arrTrailer = new byte[256 - f_intRandNum];
                    for (int ir = f_intRandNum, iy = 0; ir < 256; ir++, iy++)
                    {
                        try
                        {
                            l_arrTrailer[iy] = l_arrRandom[ir];
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteException("CreateXML.GenerateLicense", "QuataRen DataBase", ex);
                        }
                    }
                    // If the input file did not exist, the middle array is null, so Combine
                    // throws. The outer catch logs it and the method returns null with nothing
                    // written.
                    byte[] l_arrPayloadDAta = Combine(l_arrRandomBytes, l_arrEncreptedByte, l_arrTrailer);
                    l_strLicPath = Path.Combine(p_strDestLicPath, p_ProductName + ".lic").Trim();
                    // A missing destination folder is not created here, so this throws into the
                    // catch and no file is written.
                    File.Delete(l_strLicPath);
                    File.WriteAllBytes(l_strLicPath, l_arrPayloadDAta);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("CreateXML.GenerateLicense", "QuataRen DataBase", ex);
            }
            return l_strLicPath;
        }
        /// <summary>
        /// Returns the byte at the given index, or 0 after logging when the array is null or the
        /// index is out of range.
        /// </summary>
        public byte SelectRandomNum(byte[] p_byteArray, int p_intPost)
        {
            byte b = 0;
            try
            {
                b = p_byteArray[p_intPost];
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("CreateXML.SelectRandomNum", "QuataRen DataBase", ex);
            }
            return b;
        }
        public byte SelectRangeRandomNum()
        {
            int number;
            byte l_rnd = 0;
            try
            {
                System.Random random = new System.Random();
                // The upper bound is exclusive, so the result is 22 to 255 and always fits in a
                // byte. 22 leaves room for the marker, length and separators at offset 15.
                number = random.Next(22, 256);
                l_rnd = Convert.ToByte(number);

            }
            catch (Exception ex)
            {
                LogHelper.WriteException("CreateXML.SelectRangeRandomNum", "QuataRen DataBase", ex);
            }
            return l_rnd;
        }
        /// <summary>
        /// Concatenates the three arrays in order. A null argument throws at the length sum, before
        /// the try, and the catch only rethrows.
        /// </summary>
        private byte[] Combine(byte[] first, byte[] second, byte[] third)
        {
            byte[] ret = new byte[first.Length + second.Length + third.Length];
            try
            {
                Array.Copy(first, 0, ret, 0, first.Length);
                Array.Copy(second, 0, ret, first.Length, second.Length);
                Array.Copy(third, 0, ret, first.Length + second.Length,
                               third.Length);
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }
        /// <summary>
        /// Fills 256 bytes from the cryptographic generator and redraws, by recursion, whenever the
        /// first byte is a multiple of 16. That is 16 of the 256 possible values, so about one call
        /// in sixteen retries.
        /// </summary>
        private byte[] GenrateRandom()
        {
            byte[] l_arrRandomBytes = new byte[256];
            try
            {
                using (RNGCryptoServiceProvider r = new RNGCryptoServiceProvider())
                {
                    r.GetBytes(l_arrRandomBytes);
                }
                if (0 == (l_arrRandomBytes[0] % 16))
                {
                    return GenrateRandom();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("CreateXML.GenrateRandom", "QuataRen DataBase", ex);
            }
            return l_arrRandomBytes;
        }
    }
}
