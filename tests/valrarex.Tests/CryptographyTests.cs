/*
 * These tests pin down the client's cipher and signing helpers. A cipher built from a random
 * 16-character prefix plus JSON decrypts back to the JSON alone. Cryptography.AES_encrypt gives a
 * fixed Base64 text for a fixed input and key, and fails under another key. GetDictiongarySorting
 * orders pairs and joins them with ampersands. GenerateCheckCode draws only from the alphabets its
 * flags switch on.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using valrarex.Models;
using valrarex.Serves;
using Xunit;

namespace valrarex.Tests
{
    /// <summary>
    /// Login and token refresh rest on the shared cipher, the sign's pair sorting and the random prefix.
    /// </summary>
    public class CryptographyTests
    {
        [Fact]
        public void LoginAnswerDecryptsAfterDroppingTheSixteenCharacterPrefix()
        {
            string json = "{\"x_auth_token\":\"abc\",\"name\":\"张三\"}";
            // The prefix has exactly 16 characters, so AesDecrypt must strip that many to give
            // back the JSON unchanged.
            string cipher = AES_Serve.AesEncrypt(AES_Serve.GenerateCheckCode(16, true, true, true) + json, ClientSystem.AESKey);

            Assert.NotEqual(json, cipher);
            Assert.Equal(json, AES_Serve.AesDecrypt(cipher, ClientSystem.AESKey));
        }

        [Fact]
        public void CipherIsTheSharedSchemeAndAWrongKeyFails()
        {
            // AES-256-CBC, key SHA-256 of the key text, IV its first 16 bytes, PKCS#7, UTF-8, Base64.
            Assert.Equal("650dOXwwDfRAcW1Z4w9A7Q==", Cryptography.AES_encrypt("abc", "k"));
            // Empty plain text yields null rather than a cipher.
            Assert.Null(AES_Serve.AesEncrypt("", "k"));
            Assert.ThrowsAny<System.Exception>(() => Cryptography.AES_decrypt(Cryptography.AES_encrypt("abc", "k"), "other"));
        }

        [Fact]
        public void SignSortsByTheWholePairAndJoinsWithAmpersand()
        {
            var pairs = new Dictionary<string, string> { { "tempticket", "T1" }, { "msg_encrypt", "E+/=" } };
            Assert.Equal("msg_encrypt=E+/=&tempticket=T1", AES_Serve.GetDictiongarySorting(pairs));
            // The expected order puts "a=1" ahead of "a1=0".
            Assert.Equal("a=1&a1=0", AES_Serve.GetDictiongarySorting(new Dictionary<string, string> { { "a1", "0" }, { "a", "1" } }));
        }

        [Fact]
        public void CheckCodeUsesOnlyTheChosenAlphabets()
        {
            Assert.Matches(new Regex("^[0-9]{12}$"), AES_Serve.GenerateCheckCode(12, true, false, false));
            Assert.Matches(new Regex("^[a-zA-Z]{40}$"), AES_Serve.GenerateCheckCode(40, false, true, true));
            // A length of zero yields null, not an empty string.
            Assert.Null(AES_Serve.GenerateCheckCode(0, true, true, true));
        }
    }
}
