/*
 * Wraps an already encrypted file in 256 random bytes, using the same header, payload and trailer
 * layout as CreateXML.GenerateLicense. The result is written next to the running program's
 * executable as <entry assembly name>.parameter. The static offset and header length are shared by
 * all instances and replaced on each call. Failures inside the main try are logged and give a null
 * return.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Logging;

namespace SysLicensGeneration
{
    public class Parameter
    {
        public static int f_intPayLoadOffset = 0;
        public static byte f_intRandNum = 0;
        public string GenerateParameterFile(string p_EncreptedFilePath)
        {
            string l_strLicPath = null;
            byte[] l_arrRandomBytes = null;
            byte[] l_arrEncreptedByte = null;
            byte[] l_arrRandom = GenrateRandom();
            // These run before the try, so if the entry assembly cannot be read, the exception
            // reaches the caller instead of being logged. The folder comes from Location and the
            // file name from CodeBase.
            string l_strProcessFileDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string l_strProcessFileName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().CodeBase);
            try
            {
                if (null != l_arrRandom)
                {
                    // The offset is 1 to 15; for example, a first byte of 37 gives offset 5.
                    f_intPayLoadOffset = l_arrRandom[0] % 16;
                    f_intRandNum = SelectRangeRandomNum();
                    l_arrRandomBytes = new byte[f_intRandNum];
                    int l_Pos = 0;
                    for (int i = 0; i < f_intPayLoadOffset; i++, l_Pos++)
                    {
                        l_arrRandomBytes[l_Pos] = l_arrRandom[i];
                    }
                    // The marker byte holds the header length and is followed by a zero separator;
                    // with offset 5 these sit at bytes 5 and 6.
                    l_arrRandomBytes[l_Pos++] = f_intRandNum;
                    l_arrRandomBytes[l_Pos++] = 0;
                    byte[] l_FileLength = new byte[4];
                    if (File.Exists(p_EncreptedFilePath))
                    {
                        l_arrEncreptedByte = File.ReadAllBytes(p_EncreptedFilePath);
                        Int32 FileLength = l_arrEncreptedByte.Length;
                        // These four bytes, in the machine's byte order, go at bytes k+2 to k+5,
                        // followed by one more zero.
                        l_FileLength = BitConverter.GetBytes(FileLength);
                    }
                    if (l_FileLength != null)
                    {
                        for (int i = 0; i < l_FileLength.Length; i++)
                        {
                            l_arrRandomBytes[l_Pos++] = l_FileLength[i];
                        }
                        l_arrRandomBytes[l_Pos++] = 0;
                        // The rest of the header comes from the same indexes of the random buffer,
                        // so buffer bytes k to k+6 appear nowhere in the output.
                        for (int i = l_Pos; i < f_intRandNum; i++)
                        {
                            l_arrRandomBytes[l_Pos++] = l_arrRandom[i];
                        }
                    }
                    // The trailer length is 256 minus the header length; a 40-byte header gives
                    // 216 bytes, taken from buffer indexes 40 to 255.
                    byte[] l_arrTrailer = new byte[256 - f_intRandNum];
                    for (int ir = f_intRandNum, iy = 0; ir < 256; ir++, iy++)
                    {
                        try
                        {
                            l_arrTrailer[iy] = l_arrRandom[ir];
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteException("Parameter.GenerateParameterFile", "SysLicGUI", ex);
                        }
                    }
                    // A missing input file leaves the middle array null, so Combine throws and the
                    // catch logs it. The path stays null and nothing is written.
                    byte[] l_arrPayloadDAta = Combine(l_arrRandomBytes, l_arrEncreptedByte, l_arrTrailer);
                    l_strLicPath = Path.Combine(l_strProcessFileDir, l_strProcessFileName + ".parameter").Trim();
                    // Any earlier parameter file for the same program is removed and replaced.
                    File.Delete(l_strLicPath);
                    File.WriteAllBytes(l_strLicPath, l_arrPayloadDAta);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException("Parameter.GenerateParameterFile", "QuataRen DataBase", ex);
            }
            return l_strLicPath;
        }
        /// <summary>
        /// Returns the byte at the index, or 0 after logging when it cannot be read.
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
                LogHelper.WriteException("Parameter.SelectRandomNum", "QuataRen DataBase", ex);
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
                // The exclusive upper bound gives 22 to 255, which is the header length range:
                // the marker, length and separators at offset 15 end at byte 21.
                number = random.Next(22, 256);
                l_rnd = Convert.ToByte(number);

            }
            catch (Exception ex)
            {
                LogHelper.WriteException("Parameter.SelectRangeRandomNum", "QuataRen DataBase", ex);
            }
            return l_rnd;
        }
        /// <summary>
        /// Joins header, payload and trailer in that order; the catch only rethrows.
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
        /// Recurses until the first byte is not a multiple of 16; 16 of the 256 values cause a
        /// redraw.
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
                LogHelper.WriteException("Parameter.GenrateRandom", "QuataRen DataBase", ex);
            }
            return l_arrRandomBytes;
        }
    }
}
