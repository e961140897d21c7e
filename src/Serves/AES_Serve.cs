/*
 * Static helpers that share no state: AES wrappers around Cryptography with an empty-input guard,
 * a sorted key=value signing string, and random check codes built from chosen character sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace valrarex.Serves
{
    public class AES_Serve
    {
        public static string AesEncrypt(string plain, string key)
        {
            // Null or empty input returns null rather than ciphertext.
            if (String.IsNullOrEmpty(plain)) return null;
            return Cryptography.AES_encrypt(plain, key);

        }

        public static string AesDecrypt(string cipher, string key)
        {
            if (String.IsNullOrEmpty(cipher)) return null;
            string decrypted = Cryptography.AES_decrypt(cipher, key);
            // The first 16 characters of the decrypted text are dropped, and a shorter result
            // makes Remove throw ArgumentOutOfRangeException.
            return decrypted.Remove(0, 16);


        }
        /// <summary>
        /// 获取 排序 字典 
        /// </summary>
        /// <param name="ToSortingDic"></param>
        /// <returns></returns>
        public static string GetDictiongarySorting(Dictionary<string, string> ToSortingDic)
        {
            //排序
            var sortedDic = from pair in ToSortingDic orderby pair.Key + "=" + pair.Value ascending select pair;
            //获取sign
            string joined = "";
            // Pairs are ordered by the whole "key=value" text, so {b:1, a:2} becomes "a=2&b=1"
            // once the trailing ampersand is trimmed; an empty dictionary makes Remove(-1) throw.
            foreach (KeyValuePair<string, string> kv in sortedDic)
            {
                joined += kv.Key + "=" + kv.Value + "&";
            }
            string sign = joined.Remove(joined.Length - 1);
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
            byte[] randomBytes = new byte[4];
            using System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            string code = null;
            string alphabet = "";
            if (useNum == true) { alphabet += "0123456789"; }
            if (useLow == true) { alphabet += "abcdefghijklmnopqrstuvwxyz"; }
            if (useUpp == true) { alphabet += "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; }
            for (int i = 0; i < length; i++)
            {
                rng.GetBytes(randomBytes);
                // Each character is picked by reading four fresh random bytes as a uint, modulo
                // the alphabet length. With all 62 characters, the value 100 gives index 38, which
                // is 'C'. With no set chosen, the modulo by zero throws.
                code += alphabet.Substring((int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)alphabet.Length), 1);
            }
            return code;
        }
    }
}
