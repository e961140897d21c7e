using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace valrarex.Serves
{
    public class AES_Serve
    {
        public static string AesEncrypt(string str, string key)
        {
            if (String.IsNullOrEmpty(str)) return null;
            return Cryptography.AES_encrypt(str, key);

        }

        public static string AesDecrypt(string str, string key)
        {
            if (String.IsNullOrEmpty(str)) return null;
            string str1 = Cryptography.AES_decrypt(str, key);
            // Drops the first 16 decrypted characters; a shorter plaintext makes Remove throw.
            string str2 = str1.Remove(0, 16);
            return str2;


        }
        /// <summary>
        /// 获取 排序 字典 
        /// </summary>
        /// <param name="ToSortingDic"></param>
        /// <returns></returns>
        public static string GetDictiongarySorting(Dictionary<string, string> ToSortingDic)
        {
            //排序
            var sortedDic = from objDic in ToSortingDic orderby objDic.Key + "=" + objDic.Value ascending select objDic;
            //获取sign
            string str = "";
            // Sorted by the whole "key=value" text, then '&'-joined: {b:2, a:1} gives "a=1&b=2".
            foreach (KeyValuePair<string, string> kv in sortedDic)
            {
                str += kv.Key + "=" + kv.Value + "&";
            }
            // Removes the trailing '&'; an empty dictionary makes Remove throw.
            string sign = str.Remove(str.Length - 1);
            return sign;
        }
        /// <summary>
        /// 生成随机字母与数字
        /// </summary>
        /// <param name="length">生成长度</param>
        /// <returns></returns>
        public static string GenerateCheckCode(int length, bool useNum, bool useLow, bool useUpp)
        {
            //生成一定长度的随机字符串
            byte[] b = new byte[4];
            using System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            string s = null;
            string str = "";
            if (useNum == true) { str += "0123456789"; }
            if (useLow == true) { str += "abcdefghijklmnopqrstuvwxyz"; }
            if (useUpp == true) { str += "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; }
            for (int i = 0; i < length; i++)
            {
                rng.GetBytes(b);
                // Picks by a random 32-bit value modulo the alphabet size; with all flags false
                // the alphabet is empty and this throws DivideByZeroException. Length 0 returns
                // null.
                s += str.Substring((int)(BitConverter.ToUInt32(b, 0) % (uint)str.Length), 1);
            }
            return s;
        }
    }
}
