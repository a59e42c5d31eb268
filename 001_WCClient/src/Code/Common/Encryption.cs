/*
 * Static helpers turn a string into a digest or a cipher text, and back again. The hash methods
 * encode the input as UTF-8, hash it with MD5 or a SHA variant, and render the bytes as hex or
 * Base64. Each method formats its output in its own way. There are two DES pairs:
 * DESEncrypt/DESDecrypt use a built-in key and IV with Base64 text, while Encrypt/Decrypt take the
 * key from the caller and use uppercase hex text. No state is shared, and each call builds its own
 * provider, so the methods can be called in any order.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace WCClient.Code.Common
{
    public class Encryption
    {
        /// <summary>
        /// Returns lowercase hex of the 16-byte MD5 digest.
        /// </summary>
        public static string GetMD5(string myString)
        { 
            MD5 md5 = new MD5CryptoServiceProvider(); 
            byte[] fromData = Encoding.UTF8.GetBytes(myString);
            byte[] targetData = md5.ComputeHash(fromData);
            string byte2String = null;
            for (int i = 0; i < targetData.Length; i++)
            {
                // The "x" format writes no zero padding, so byte 0x0A gives "a" and 0xAB gives
                // "ab". The result can therefore be shorter than 32 characters and may not match a
                // padded hex digest.
                byte2String += targetData[i].ToString("x");
            }
            return byte2String;
        }

        /// <summary>
        /// Returns 16 uppercase hex characters taken from the middle of the MD5 digest.
        /// </summary>
        public static string Encrypt16Bit(string password)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The offset 4 and length 8 select digest bytes 4 through 11. BitConverter writes them
            // as "AB-CD-…", and removing the dashes leaves 8 × 2 = 16 characters.
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(password)), 4, 8).Replace("-", "");
        }

        public static string Encrypt32Bit(string password)
        {
            string pwd = "";
            MD5 md5 = MD5.Create();
            byte[] s = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            for (int i = 0; i < s.Length; i++)
            {
                // "X" is uppercase but unpadded, like GetMD5, so 0x05 adds just "5" and the length
                // can fall below 32.
                pwd = pwd + s[i].ToString("X");
            }
            return pwd;
        }
        public static string Encrypt64Bit(string password)
        {
            MD5 md5 = MD5.Create();
            byte[] s = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            // Sixteen digest bytes always encode to 24 Base64 characters ending in "==".
            return Convert.ToBase64String(s);
        }
        public static string DESEncrypt(string inputString)
        {
            MemoryStream mStream = null;
            CryptoStream cStream = null;
            StreamWriter sWriter = null;
            DESCryptoServiceProvider dsp = new DESCryptoServiceProvider();
            try
            {
                mStream = new MemoryStream();
                // DES needs an 8-byte key and an 8-byte IV, so both literals must stay exactly 8
                // ASCII characters. DESDecrypt must use the same pair to read this output.
                cStream = new CryptoStream(mStream, dsp.CreateEncryptor(Encoding.ASCII.GetBytes("qwenmrui"), Encoding.ASCII.GetBytes("yuioplkj")), CryptoStreamMode.Write);
                sWriter = new StreamWriter(cStream);
                sWriter.Write(inputString);
                // The writer's buffer is flushed into the crypto stream first. FlushFinalBlock
                // then adds the padding block; without it the last partial block would be missing
                // from mStream.
                sWriter.Flush();
                cStream.FlushFinalBlock();
                // GetBuffer can return an array larger than the data written, so only the first
                // Length bytes are encoded.
                return Convert.ToBase64String(mStream.GetBuffer(), 0, (int)mStream.Length);
            }
            finally
            {
                // Closing the writer also closes the streams beneath it, so the later Close calls
                // find them already closed.
                if (sWriter != null)
                {
                    sWriter.Close();
                }

                if (cStream != null)
                {
                    cStream.Close();
                }

                if (mStream != null)
                {
                    mStream.Close();
                }
            }
        }

        public static string DESDecrypt(string inputString)
        {
            MemoryStream mStream = null;
            CryptoStream cStream = null;
            StreamReader sReader = null;
            DESCryptoServiceProvider dsp = new DESCryptoServiceProvider();
            
            try
            {
                // Input that is not valid Base64 throws here, and the exception reaches the caller
                // because this method has no catch.
                mStream = new MemoryStream(Convert.FromBase64String(inputString));
                cStream = new CryptoStream(mStream, dsp.CreateDecryptor(Encoding.ASCII.GetBytes("qwenmrui"), Encoding.ASCII.GetBytes("yuioplkj")), CryptoStreamMode.Read);
                sReader = new StreamReader(cStream);
                // StreamReader reads UTF-8 by default, which matches the encoding DESEncrypt's
                // StreamWriter wrote with.
                return sReader.ReadToEnd();
            }
            finally
            {
                if (sReader != null)
                {
                    sReader.Close();
                }

                if (cStream != null)
                {
                    cStream.Close();
                }

                if (mStream != null)
                {
                    mStream.Close();
                }
            }
        }

        /// <summary>
        /// Any exception, such as a key that is not 8 ASCII bytes, is swallowed and gives "".
        /// </summary>
        public static string Encrypt(string pToEncrypt, string sKey)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray;	
                inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);
                des.Key = Encoding.ASCII.GetBytes(sKey);
                // The same key bytes also serve as the IV, so Decrypt only needs the key string.
                des.IV = Encoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // With the default PKCS7 padding, 5 input bytes become one 8-byte block (16 hex
                // characters). An exact 8 bytes becomes 16 bytes, because a whole padding block is
                // added.
                cs.FlushFinalBlock();

                byte[] ret = ms.ToArray();
                StringBuilder ret2 = new StringBuilder();
                for (int i = 0; i < ret.Length; i++)
                {
                    byte b = ret[i];
                    // "X2" pads each byte to two uppercase digits, so the text is always twice the
                    // cipher length.
                    ret2.AppendFormat("{0:X2}", b);
                }
                return ret2.ToString();
            }
            catch 
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same key. Bad hex, a wrong key length or bad padding all end
        /// in the catch and return "".
        /// </summary>
        public static string Decrypt(string pToDecrypt, string sKey)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Integer division drops an odd trailing character, so "ABC" parses only "AB".
                byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
                for (int x = 0; x < pToDecrypt.Length / 2; x++)
                {
                    // Each pair of characters is read as base-16, for example "7F" becomes 127.
                    int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                    inputByteArray[x] = (byte)i;
                }

                des.Key = Encoding.ASCII.GetBytes(sKey);
                des.IV = Encoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch
            {
                return "";
            }

        }

        public static string SHA_1(string str)
        {
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            byte[] bytes2 = sha.ComputeHash(bytes);
            // Clear only releases the provider; the digest already sits in bytes2.
            sha.Clear();

            string code = "";
            string temp;
            long fstr=0;

            // Each byte yields two uppercase hex characters, high nibble first, so the 20-byte
            // SHA-1 digest gives 40 characters.
            for (int i = 0; i < bytes2.Count(); i++)
            {
                // For the byte 175 (0xAF), 175 / 16 = 10, which is above 9, so it maps to 10 − 10
                // + 65 = 'A'.
                fstr = bytes2[i] / 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    // Values 0 to 9 add to 48, the code of '0'.
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;

                // For the same byte, 175 % 16 = 15, which gives 15 − 10 + 65 = 'F'.
                fstr = bytes2[i] % 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;
            }

            return code;
        }

        /// <summary>
        /// Uses the same nibble-to-character loop as SHA_1; the 32-byte digest gives 64 characters.
        /// </summary>
        public static string SHA_256(string str)
        {
            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            byte[] bytes2 = sha.ComputeHash(bytes);
            sha.Clear();

            string code = "";
            string temp;
            long fstr=0;

            for (int i = 0; i < bytes2.Count(); i++)
            {
                fstr = bytes2[i] / 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;

                fstr = bytes2[i] % 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;
            }

            return code;
        }

        /// <summary>
        /// Uses the same nibble loop; the 48-byte SHA-384 digest gives 96 characters.
        /// </summary>
        public static string SHA_384(string str)
        {
            SHA384CryptoServiceProvider sha = new SHA384CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            byte[] bytes2 = sha.ComputeHash(bytes);
            sha.Clear();

            string code = "";
            string temp;
            long fstr=0;

            for (int i = 0; i < bytes2.Count(); i++)
            {
                fstr = bytes2[i] / 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;

                fstr = bytes2[i] % 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;
            }

            return code;
        }

        /// <summary>
        /// Uses the same nibble loop; the 64-byte SHA-512 digest gives 128 uppercase characters.
        /// </summary>
        public static string SHA_512(string str)
        {
            SHA512CryptoServiceProvider sha = new SHA512CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            byte[] bytes2 = sha.ComputeHash(bytes);
            sha.Clear();

            string code = "";
            string temp;
            long fstr=0;

            for (int i = 0; i < bytes2.Count(); i++)
            {
                fstr = bytes2[i] / 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;

                fstr = bytes2[i] % 16;
                if (fstr > 9)
                {
                    char ch = (char)(fstr - 10 + 65);//大写
                    temp = ch.ToString();
                }
                else
                {
                    char ch = (char)(fstr + 48);
                    temp = ch.ToString();
                }
                code = code + temp;
            }

            return code;
        }
    }
}
