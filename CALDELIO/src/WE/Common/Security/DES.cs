/*
 * Turns a string into DES ciphertext bytes and back, with both methods building the same fixed key
 * and IV, so Decrypt recovers only what was encrypted with those values. The text is written as a
 * line, and Decrypt removes that trailing line break again.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace WE.Common.Security
{
    public class DES
    {
        #region ENCRYPTION\DECRYPTION METHODS

        /// <summary>
        /// Encrypt text
        /// </summary>
        /// <param name="PlainText">Plain text string</param>
        /// <returns>Encrypted text</returns>
        public static byte[] Encrypt(string PlainText)
        {
            // Null or empty input returns null rather than an empty array; Decrypt maps null and
            // empty back to "".
            if (string.IsNullOrEmpty(PlainText))
                return null;
            var des = new DESCryptoServiceProvider();
            var enc = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            var iV = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };
            var ms = new System.IO.MemoryStream();
            var cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(enc, iV), System.Security.Cryptography.CryptoStreamMode.Write);
            var sw = new StreamWriter(cs);
            sw.WriteLine(PlainText);
            // Closing the writer flushes its UTF-8 text into the CryptoStream and closes it, which
            // writes the final padded block; only after that does ms hold the whole ciphertext.
            // ToArray can still be called on the closed MemoryStream.
            sw.Close();
            cs.Close();

            var buffer = ms.ToArray();
            ms.Close();
            return buffer;
        }

        /// <summary>
        /// Decrypt encrypted binary data
        /// </summary>
        /// <param name="CypherText">Binary data</param>
        /// <returns>Plain text string</returns>
        public static string Decrypt(byte[] CypherText)
        {
            var Result = string.Empty;
            if (CypherText == null || CypherText.Length == 0)
                return Result;
            var des = new DESCryptoServiceProvider();
            var enc = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            var iV = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };
            var ms = new System.IO.MemoryStream(CypherText);
            var cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(enc, iV), System.Security.Cryptography.CryptoStreamMode.Read);
            var sr = new StreamReader(cs);
            // If reading throws, e.g. when the padding does not check out for data not made by
            // Encrypt, the exception is dropped and Result stays "".
            try
            {
                var text = sr.ReadToEnd();
                // WriteLine appended Environment.NewLine, so "\r\n" is stripped first and a lone
                // "\n" otherwise; e.g. "abc\r\n" gives "abc".
                Result = text.EndsWith("\r\n", System.StringComparison.Ordinal) ? text.Substring(0, text.Length - 2) : text.EndsWith("\n", System.StringComparison.Ordinal) ? text.Substring(0, text.Length - 1) : text;
                sr.Close();
                cs.Close();
                ms.Close();
            }
            catch
            {
            }
            return Result;
        }
        #endregion
    }
}
