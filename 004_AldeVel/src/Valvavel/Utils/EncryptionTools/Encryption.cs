using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Valvavel.Utils.EncryptionTools
{
    public static class Encryption
    {
        private static byte[] key = new byte[16];
        private static byte[] vector = new byte[16];
        private static string salt = "SALT_PLACEHOLDER";

        private static SymmetricAlgorithm m_Algorithm;
        private static byte[] m_Key = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
        private static byte[] m_IV = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");

        /// <summary>
        /// Run SHA-512 on string to get a hash string return.
        /// </summary>
        /// <param name="data">String to hash</param>
        /// <returns>Hashed string</returns>
        private static string HashData(string data)
        {
            HashAlgorithm hashAlgo = SHA512.Create();
            var bytes = hashAlgo.ComputeHash(Encoding.Unicode.GetBytes(data));
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encrypt a string, used when save credentials on local machine
        /// </summary>
        /// <param name="text2Encrypt"></param>
        /// <returns></returns>
        public static string Encrypt(string text2Encrypt)
        {
            m_Algorithm = SymmetricAlgorithm.Create();

            // A Memory stream for encryption
            var memStream = new MemoryStream();

            // Get a strem to encrypt
            byte[] bytes = Encoding.UTF8.GetBytes(text2Encrypt);

            using (CryptoStream cs = new CryptoStream(memStream, m_Algorithm.CreateEncryptor(m_Key, m_IV), CryptoStreamMode.Write))
            {
                // Crypt the string
                cs.Write(bytes, 0, bytes.Length);
            }

            String encryptedValue = Convert.ToBase64String(memStream.ToArray());
            memStream.Close();
            memStream.Dispose();
            memStream = null;
            return encryptedValue;
        }

        /// <summary>
        /// Hash user name and password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string HashLogin(string userName, string password)
        {
            var s = new StringBuilder();
            s.Append(salt);
            s.Append(userName);
            return HashData(String.Format("{0}{1}", s, password));
        }

        /// <summary>
        /// Decrypt a string, used when we get stored credentials on local machine
        /// </summary>
        /// <param name="text2Decrypt"></param>
        /// <returns></returns>
        public static string Decrypt(string text2Decrypt)
        {
            if (String.IsNullOrEmpty(text2Decrypt))
            {
                return text2Decrypt;
            }
            m_Algorithm = SymmetricAlgorithm.Create();
            var memStream = new MemoryStream(Convert.FromBase64String(text2Decrypt));

            byte[] bytes = new System.Byte[memStream.Length];
            int bytesRead;

            using (CryptoStream cs = new CryptoStream(memStream, m_Algorithm.CreateDecryptor(m_Key, m_IV), CryptoStreamMode.Read))
            {
                // Decrypt the string
                bytesRead = cs.Read(bytes, 0, (int)memStream.Length);
            }

            memStream.Close();
            memStream.Dispose();
            memStream = null;

            return Encoding.UTF8.GetString(bytes, 0, bytesRead);
        }
    }
}
