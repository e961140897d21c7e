using System;
using System.Security.Cryptography;
using System.Text;

namespace valrarex.Serves
{
    /// <summary>
    /// 与服务端共用的加解密：AES-256-CBC，密钥为密钥文本的 SHA-256，IV 为密钥前 16 字节，PKCS#7，UTF-8，Base64。
    /// </summary>
    public class Cryptography
    {
        public static string AES_encrypt(string plain, string key)
        {
            using (Aes aes = Create(key))
            using (ICryptoTransform ct = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(ct.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string AES_decrypt(string cipher, string key)
        {
            using (Aes aes = Create(key))
            using (ICryptoTransform ct = aes.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(ct.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes Create(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            byte[] iv = new byte[16];
            Array.Copy(aes.Key, iv, 16);
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
