using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Xunit;

namespace LanviDex.Tests
{
    public class RsaKeyResourceTests
    {
        // Reads LanviDex.Properties.Resources.RsaPublicKey from the built exe, as ImportPublicKey does.
        private static byte[] ReadKeyResource()
        {
            Assembly tool = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "LanviDex.exe"));
            Type resources = tool.GetType("LanviDex.Properties.Resources", true);
            PropertyInfo key = resources.GetProperty("RsaPublicKey", BindingFlags.Static | BindingFlags.NonPublic);
            return (byte[])key.GetValue(null);
        }

        [Fact]
        public void KeyResourceDecryptsWhatItEncrypts()
        {
            string keytxt = new StreamReader(new MemoryStream(ReadKeyResource())).ReadToEnd();
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(keytxt);
                Assert.Equal(2048, rsa.KeySize);

                // EncryptFile encrypts the AES key; DecryptFile must get it back.
                byte[] aesKey = new byte[32];
                RandomNumberGenerator.Fill(aesKey);
                byte[] keyEncrypted = rsa.Encrypt(aesKey, false);
                Assert.Equal(aesKey, rsa.Decrypt(keyEncrypted, false));
            }
        }
    }
}
