/*
 * Wraps the .NET RSA and DSA providers, SHA1 hashing, and byte, string and hex conversions. Keys
 * arrive as XML strings. Each public method loads the key into a provider and exports the public
 * or private parameters it needs. It then passes them to a private helper, which imports them into
 * a new provider and encrypts, decrypts, signs or verifies. Strings enter through StringToBytes,
 * which keeps one byte per character. DSA signing and verification work on a SHA1 hash computed by
 * CreateHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace CopyProtectorLib
{
    public class Crypto
    {
        // Encrypt input string using RSA algorithm. 
        public static string EncryptRSA(string dataToEncrypt, string rsaKeys)
        {
            // A null input or key returns null instead of throwing, but key text that is not valid
            // key XML makes FromXmlString throw.
            if (dataToEncrypt != null && rsaKeys != null)
            {
                UnicodeEncoding byteConverter = new UnicodeEncoding();
                byte[] dataToEncryptBytes = StringToBytes(dataToEncrypt);
                
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(rsaKeys);
                
                // Only the public parameters are exported, so a public-only key is enough. False
                // selects PKCS#1 v1.5 padding, which limits input to the modulus size minus 11
                // bytes, for example 117 bytes for a 1024-bit key.
                byte[] encryptedDataBytes = RSAEncrypt(dataToEncryptBytes, rsa.ExportParameters(false), false);

                // The ciphertext bytes are read as UTF-16, so a 128-byte ciphertext becomes a
                // 64-character string.
                return byteConverter.GetString(encryptedDataBytes);
            }
            else
                return null;
        }

        // Decrypt input string using RSA algorithm.
        public static string DecryptRSA(string dataToDecrypt, string rsaKeys)
        {
            if (dataToDecrypt != null && rsaKeys != null)
            {
                UnicodeEncoding byteConverter = new UnicodeEncoding();
                byte[] dataToDecryptBytes = StringToBytes(dataToDecrypt);
                
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(rsaKeys);
                
                
                // Exporting with true needs the private parts in the key XML; with a public-only
                // key, ExportParameters throws a CryptographicException.
                byte[] encryptedDataBytes = RSADecrypt(dataToDecryptBytes, rsa.ExportParameters(true), false);

                return byteConverter.GetString(encryptedDataBytes);
            }
            else
                return null;
        }
        
        // Encrypt input string using RSA algorithm.
        private static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {

            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.ImportParameters(RSAKeyInfo);

            return RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
        }

        // Decrypt input string using RSA algorithm.
        private static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {            
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.ImportParameters(RSAKeyInfo);

            return RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
        }
        
        // Sign input string using DSA algorithm.
        public static byte[] SignDSA(string dataToEncrypt, string dsaKeys)
        {
            if (dataToEncrypt != null && dsaKeys != null)
            {
                // The string is reduced to its 20-byte SHA1 hash first, because the DSA formatter
                // signs a hash rather than raw data.
                byte[] encryptedBytes = CreateHash(StringToBytes(dataToEncrypt));
                DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
                dsa.FromXmlString(dsaKeys);
                
                return DSAEncrypt(encryptedBytes, dsa.ExportParameters(true), "SHA1");
            }
            else
                return null;
        }

        // Sign input byte[] using DSA algorithm.
        public static byte[] SignDSA(byte[] bs, string dsaKeys)
        {
            if (bs != null && dsaKeys != null)            
            {
                DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();                
                dsa.FromXmlString(dsaKeys);
                
                // The bytes go to the formatter unchanged, so they must already be a 20-byte SHA1
                // hash such as CreateHash(byte[]) returns.
                return DSAEncrypt(bs, dsa.ExportParameters(true), "SHA1");
            }
            else
                return null;
        }

        // Verify with DSA algorithm if origData string is signed with specified DSA signature.
        public static bool VerifyDSA(string origData, byte[] toDecryptB, string dsaKeys)
        {
            // The data is hashed the same way SignDSA(string) hashes it, so only the same string
            // gives a matching hash.
            if (toDecryptB != null && dsaKeys != null)            
            {
                byte[] encryptedBytes = CreateHash(StringToBytes(origData));
                
                DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();                
                dsa.FromXmlString(dsaKeys);               
                
                // Verification uses only the public parameters. A wrong hash or signature returns
                // false.
                return DSADecrypt(encryptedBytes, toDecryptB, dsa.ExportParameters(false), "SHA1");
            }
            else
                return false;
        }
        
        // Sign input string using DSA algorithm.
        private static byte[] DSAEncrypt(byte[] DataToEncrypt, DSAParameters DSAKeyInfo, Object hashAlgorithm)
        {
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();                        
            dsa.ImportParameters(DSAKeyInfo);

            DSASignatureFormatter DSAFormatter = new DSASignatureFormatter(dsa);

            // The hash name tells the formatter which algorithm produced the input hash.
            DSAFormatter.SetHashAlgorithm((string)hashAlgorithm);
            return DSAFormatter.CreateSignature(DataToEncrypt);
        }

        // Verify with DSA algorithm if DataToDecrypt string is signed with specified DSA signature.
        private static bool DSADecrypt(Object data, Object DataToDecrypt, DSAParameters DSAKeyInfo, Object hashAlgorithm)
        {
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.ImportParameters(DSAKeyInfo);

            DSASignatureDeformatter DSADeformatter = new DSASignatureDeformatter(dsa);
            DSADeformatter.SetHashAlgorithm((string)hashAlgorithm);
            return DSADeformatter.VerifySignature((byte[])data, (byte[])DataToDecrypt);
        }

         // Create SHA1 hash from the input string.
        public static string CreateHash(string dataToEncrypt)
        {
            // SHA1 yields 20 bytes, and group 2 writes each as two lowercase hex digits, giving 40
            // characters.
            return BytesToHex(CreateHash(StringToBytes(dataToEncrypt)), 2);            
        }

        // Create SHA1 hash from the input byte[].
        public static byte[] CreateHash(byte[] data)
        {
            HashAlgorithm provider = new SHA1CryptoServiceProvider();
            return provider.ComputeHash(data);
        }

        // Convert a string to byte[].
        public static byte[] StringToBytes(string str)
        {
            if (str == null)
                return null;

            var charArray = str.ToCharArray();
            var bytes = new byte[charArray.Length];

            for (var i = 0; i < charArray.Length; i++)
            {
                // The cast keeps only the low 8 bits of each character: 'A' (0x0041) and U+0141
                // both become 0x41, so different strings can produce equal bytes.
                bytes[i] = (byte)charArray[i];
            }

            return bytes;
        }

        // Convert byte[] to hex string.
        public static string BytesToHex(byte[] bytes, int group)
        {
            var builder = new StringBuilder();

            for (var i = 0; i < bytes.Length; i++)
            {
                // group becomes the minimum format width. With group 2, byte 0x0A gives "0a"; with
                // group 1 it gives "a", so the output is not fixed-width.
                builder.Append(bytes[i].ToString(string.Format("x{0}", group)));
            }
            return builder.ToString();
        }

        // Convert hex string to byte[].
        public static byte[] HexToBytes(string str, int group)
        {
            if (str == null)
                return null;

            if (group <= 0)
                return null;
            
            // The length rounds down, so trailing characters that do not fill a group are dropped:
            // "0a1" with group 2 gives one byte, 0x0A.
            var bytes = new byte[(int)Math.Floor((double)str.Length / group)];
            char[] tmpCharArray = str.ToCharArray();

            var tmpStrBuilder = new StringBuilder(group, group);
            for (int i = 0, j = 0; i < tmpCharArray.Length; i++)
            {
                tmpStrBuilder.Append(tmpCharArray[i]);
                if (tmpStrBuilder.Length == group)
                {
                    // Each group is parsed as base 16. With a group above 2, a value over 255 such
                    // as "100" makes Convert.ToByte throw an OverflowException.
                    bytes[j++] = Convert.ToByte(tmpStrBuilder.ToString(), 16);
                    tmpStrBuilder.Remove(0, group);
                }
            }
            return bytes;
        }

        // Convert byte[] to string.
        public static string BytesToUTF(byte[] bytes)
        {
            UnicodeEncoding byteConverter = new UnicodeEncoding();
            // Bytes are decoded as little-endian UTF-16, two per character.
            return byteConverter.GetString(bytes);
        }
    }
}
