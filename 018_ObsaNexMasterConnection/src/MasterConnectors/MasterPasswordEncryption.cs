/*
 * Encrypts and decrypts a password with AES, using key bytes from LicenseHandler.GenerateUIDBytes
 * and a fixed initialization vector. Decryption therefore needs the same key bytes that encryption
 * used.
 */
using QLicense;
using System.Security.Cryptography;
using System.Text;

namespace ObsaNex.MasterConnection.MasterConnectors
{
    public class MasterPasswordEncryption
    {
        private static readonly Lazy<byte[]> _initVectorLazy = new(() =>
        {
            // The UTF-8 bytes are cut or zero-padded to 16, the AES block size the IV must match.
            byte[] bytes = Encoding.UTF8.GetBytes("IV_SEED_PLACEHOLDER");
            Array.Resize(ref bytes, 16);
            return bytes;
        });

        public static byte[] EncryptPassword(string password)
        {
            using var myAes = Aes.Create();
            using var encryptor = myAes.CreateEncryptor(LicenseHandler.GenerateUIDBytes(), _initVectorLazy.Value);
            return Crypt(Encoding.UTF8.GetBytes(password), encryptor);
        }

        /// <summary>
        /// Returns an empty string instead of throwing when decryption fails, such as with a
        /// different key or damaged data.
        /// </summary>
        public static string? DecryptPassword(byte[] data)
        {
            string? result = string.Empty;

            using var myAes = Aes.Create();
            using var decryptor = myAes.CreateDecryptor(LicenseHandler.GenerateUIDBytes(), _initVectorLazy.Value);
            try
            {
                byte[] decryptedBytes = Crypt(data, decryptor);
                result = Encoding.UTF8.GetString(decryptedBytes);
            }
            catch
            {
            }

            return result;
        }


        private static byte[] Crypt(byte[] data, ICryptoTransform cryptor)
        {
            using var cryptedStream = new MemoryStream();
            // Disposing the CryptoStream flushes the final padded block, so the buffer is read
            // only after this block closes.
            using (var cryptStream = new CryptoStream(cryptedStream, cryptor, CryptoStreamMode.Write))
            {
                cryptStream.Write(data, 0, data.Length);
            }

            return cryptedStream.ToArray();
        }
    }
}
