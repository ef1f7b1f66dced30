using System.Security.Cryptography;
using System.Text;

namespace ElnoLin
{
    /// <summary>
    /// Encrypts the names and values kept in Preferences. Deterministic (fixed key and IV), since
    /// an encrypted name is itself the preference key.
    /// </summary>
    public static class Cryptography
    {
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("ElnoLin.LocalStorage.Key"));
        static readonly byte[] IV = MD5.HashData(Encoding.UTF8.GetBytes("ElnoLin.LocalStorage.IV"));

        public static string Encryption(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), IV));
        }

        public static string Decryption(string text)
        {
            try
            {
                using var aes = Aes.Create();
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), IV));
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
