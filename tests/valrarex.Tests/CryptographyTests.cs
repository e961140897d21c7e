using System.Collections.Generic;
using valrarex.Models;
using valrarex.Serves;
using Xunit;

namespace valrarex.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void LoginAnswerDecryptsAfterDroppingTheSixteenCharacterPrefix()
        {
            string json = "{\"x_auth_token\":\"abc\"}";
            string cipher = AES_Serve.AesEncrypt(AES_Serve.GenerateCheckCode(16, true, true, true) + json, ClientSystem.AESKey);

            Assert.NotEqual(json, cipher);
            Assert.Equal(json, AES_Serve.AesDecrypt(cipher, ClientSystem.AESKey));
        }
    }
}
