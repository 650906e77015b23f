/*
 * Packs a list of strings into one tamper-evident text: each value is Base64-encoded and the
 * results are joined with semicolons. The joined text is then Base64-encoded again and prefixed
 * with a 32-character lowercase hex MD5 of that Base64 text plus a fixed salt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace CopyProtectorLib
{
    public class DataEncoding
    {
        public static String EncodeDataForSending(String[] values)
        {
            StringBuilder content = new StringBuilder();

            foreach (String value in values)
            {
                content.AppendFormat("{0}{1}", EncodeToBase64(value), ";");
            }

            //Remove the extra separator if exists
            if (content.Length >= ";".Length)
            {
                content.Remove(content.Length - ";".Length, ";".Length);
            }

            return EncryptString(content.ToString());
        }

        public static string EncryptString(string text)
        {
            string addSalt = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

            String sk = "YOUR_SALT_HERE";

            // MD5 gives 16 bytes, so the x2 loop yields 32 hex characters, and a reader can split
            // the result at index 32 into hash and payload.
            byte[] md5data = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(addSalt + sk));

            StringBuilder encrypt = new StringBuilder();

            for (int cnt = 0; cnt < md5data.Length; cnt++)
            {
                encrypt.Append(md5data[cnt].ToString("x2"));
            }

            return encrypt.ToString() + addSalt;
        }

        public static String EncodeToBase64(String text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

    }
}
