using System.Security.Cryptography;
using System.Text;

namespace quavoza.top0CameraTool.TOP0ServerTools
{
    /// <summary>
    /// The cipher shared with the vendor's server: AES-CBC, the key from SHA-256 of the key text, the IV from MD5 of the IV text.
    /// A response is encrypted with its key as the IV text.
    /// </summary>
    public static class EncryptHelper
    {
        /// <summary>
        /// Lower case hex of the MD5 of the UTF-8 text
        /// </summary>
        public static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower();
        }

        /// <summary>
        /// Base64 of the encrypted text
        /// </summary>
        public static string ZKSKeyEncrypt(string text, string key, string iv)
        {
            using var aes = CreateAes(key, iv);
            byte[] plainBytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(aes.EncryptCbc(plainBytes, aes.IV));
        }

        /// <summary>
        /// Decrypt a response of the server, encrypted with the key
        /// </summary>
        public static string DecryptStr(string text, string key)
        {
            using var aes = CreateAes(key, key);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), aes.IV));
        }

        static Aes CreateAes(string key, string iv)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
            return aes;
        }
    }
}
