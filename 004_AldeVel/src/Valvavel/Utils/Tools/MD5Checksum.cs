/*
 * Produces hex MD5 digests, either of a file's bytes or of a string's ASCII bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Valvavel.Utils.Tools
{
    public class MD5Checksum
    {
        public static string GetMD5HashFromFile(string fileName)
        {
            byte[] hash = null;
            // FileShare.ReadWrite lets the hash be taken while other processes have the file open
            // for writing.
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                hash = md5.ComputeHash(file);
                file.Close();
            }

            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Lowercase hex, two digits per byte: 32 characters for the 16-byte digest.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static string CreateMD5HashFromString(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Characters outside ASCII are encoded as '?' before hashing.
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // Uppercase hex, unlike the file digest, so the outputs of the two methods
                    // differ in case.
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
