using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace quant.Utils
{
    /// <summary>
    /// AES加解密（CBC，PKCS7填充），密钥和向量由调用方给出
    /// </summary>
    class QuantAES
    {
        public static byte[] Encrypt(string plainText, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(buffer, 0, buffer.Length);
                }
                return ms.ToArray();
            }
        }

        public static string Decrypt(byte[] cipherData, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            using (MemoryStream ms = new MemoryStream(cipherData))
            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        // 密文以Base64字符串表示
        public static string EncryptToString(string plainText, byte[] key, byte[] iv)
        {
            return Convert.ToBase64String(Encrypt(plainText, key, iv));
        }

        public static string DecryptFromString(string cipherText, byte[] key, byte[] iv)
        {
            return Decrypt(Convert.FromBase64String(cipherText), key, iv);
        }
    }
}
