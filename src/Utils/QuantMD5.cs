using System.Security.Cryptography;
using System.Text;

namespace quant.Utils
{
    class QuantMD5
    {
        // 字符串的MD5，32位小写十六进制
        public static string Encrypt(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
