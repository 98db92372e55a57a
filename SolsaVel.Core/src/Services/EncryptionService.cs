using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Maui.Storage;
using SolsaVel.Core.Logging;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// AES with a random 256-bit key made on first use and kept in secure storage. Every output
    /// starts with its own random IV.
    /// </summary>
    public class EncryptionService : IEncryptionService
    {
        private const string KeyStorageKey = "EncryptionServiceKey";
        private byte[] _key;

        private byte[] Key
        {
            get
            {
                if (_key != null) return _key;
                var stored = SecureStorage.GetAsync(KeyStorageKey).GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(stored))
                {
                    stored = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                    SecureStorage.SetAsync(KeyStorageKey, stored).GetAwaiter().GetResult();
                }
                return _key = Convert.FromBase64String(stored);
            }
        }

        public string GenerateRandomPincode(int length = 6)
        {
            var pin = new StringBuilder(length);
            for (int i = 0; i < length; i++)
                pin.Append(RandomNumberGenerator.GetInt32(10));
            return pin.ToString();
        }

        public string Encrypt(string data) => Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(data ?? string.Empty)));

        public string Decrypt(string data)
        {
            var bytes = Convert.FromBase64String(data);
            using var aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
        }

        public bool EncryptBytesToFile(string fileName, byte[] data)
        {
            try
            {
                File.WriteAllBytes(fileName, EncryptBytes(data));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(EncryptionService), $"Failed writing {fileName} - {ex.Message}");
                return false;
            }
        }

        private byte[] EncryptBytes(byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(data, aes.IV);
            var result = new byte[16 + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, 16);
            return result;
        }
    }
}
