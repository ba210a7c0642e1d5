using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// AES-256 in CBC mode with PKCS7 padding and a new random IV for every encryption, stored in
    /// front of the ciphertext. The Aes256 members use the SHA-256 hash of the pass phrase as the
    /// key; the WithPassPhraseAes256 members derive the key from the pass phrase and a random salt
    /// with PBKDF2 and store the salt in front of the IV. Strings are UTF-8 and their ciphertext is
    /// Base64. On failure the string members return null and the file members false, with the
    /// reason in results; on success results is empty.
    /// </summary>
    internal class EncryptionUtilities : IEncryptionUtilities, IDisposable
    {
        private const int BlockSize = 16;
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Pbkdf2Iterations = 10000;

        /// <summary>
        /// Key for BasicXorEncrypt and BasicXorDecrypt when the caller gives none.
        /// </summary>
        private const string DefaultXorKey = "Common.Utilities.EncryptionUtilities";

        private readonly Aes _aes;

        public EncryptionUtilities()
        {
            _aes = Aes.Create();
            _aes.KeySize = KeySize * 8;
            _aes.Mode = CipherMode.CBC;
            _aes.Padding = PaddingMode.PKCS7;
        }

        public bool EncryptFileAes256(string inFile, string outFile, bool deleteInFile, string passPhrase, out string results)
        {
            return TransformFile(inFile, outFile, deleteInFile, data => Encrypt(data, passPhrase, false), out results);
        }

        public bool DecryptFileAes256(string inFile, string outFile, bool deleteInFile, string passPhrase, out string results)
        {
            return TransformFile(inFile, outFile, deleteInFile, data => Decrypt(data, passPhrase, false), out results);
        }

        public bool EncryptFileWithPassPhraseAes256(string inFile, string outFile, bool deleteInFile, string passPhrase, out string results)
        {
            return TransformFile(inFile, outFile, deleteInFile, data => Encrypt(data, passPhrase, true), out results);
        }

        public bool DecryptFileWithPassPhraseAes256(string inFile, string outFile, bool deleteInFile, string passPhrase, out string results)
        {
            return TransformFile(inFile, outFile, deleteInFile, data => Decrypt(data, passPhrase, true), out results);
        }

        public string EncryptStringAes256(string value, string passPhrase, out string results)
        {
            return TransformString(() => Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(value), passPhrase, false)), out results);
        }

        public string DecryptStringAes256(string value, string passPhrase, out string results)
        {
            return TransformString(() => Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(value), passPhrase, false)), out results);
        }

        public string EncryptStringWithPassPhraseAes256(string value, string passPhrase, out string results)
        {
            return TransformString(() => Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(value), passPhrase, true)), out results);
        }

        public string DecryptStringWithPassPhraseAes256(string value, string passPhrase, out string results)
        {
            return TransformString(() => Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(value), passPhrase, true)), out results);
        }

        /// <summary>
        /// Masks a stored value by XOR with the key's UTF-8 bytes and returns it as Base64. This
        /// only keeps the value from being read at a glance; it is not encryption. Null and empty
        /// values are returned as they are.
        /// </summary>
        public string BasicXorEncrypt(string value, string key = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value), key));
        }

        /// <summary>
        /// Reverses BasicXorEncrypt when given the same key.
        /// </summary>
        public string BasicXorDecrypt(string value, string key = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(value), key));
        }

        public void Dispose()
        {
            _aes.Dispose();
        }

        private static byte[] Xor(byte[] data, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? DefaultXorKey : key);
            var result = new byte[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ keyBytes[i % keyBytes.Length]);
            }
            return result;
        }

        /// <summary>
        /// Output layout: [salt when derived] IV ciphertext.
        /// </summary>
        private byte[] Encrypt(byte[] plain, string passPhrase, bool deriveKey)
        {
            var salt = new byte[deriveKey ? SaltSize : 0];
            if (deriveKey)
            {
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(salt);
                }
            }

            _aes.Key = GetKey(passPhrase, salt, deriveKey);
            _aes.GenerateIV();
            using (var encryptor = _aes.CreateEncryptor())
            {
                var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return salt.Concat(_aes.IV).Concat(cipher).ToArray();
            }
        }

        private byte[] Decrypt(byte[] data, string passPhrase, bool deriveKey)
        {
            var offset = deriveKey ? SaltSize : 0;
            var salt = data.Take(offset).ToArray();
            _aes.Key = GetKey(passPhrase, salt, deriveKey);
            _aes.IV = data.Skip(offset).Take(BlockSize).ToArray();
            using (var decryptor = _aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, offset + BlockSize, data.Length - offset - BlockSize);
            }
        }

        private static byte[] GetKey(string passPhrase, byte[] salt, bool deriveKey)
        {
            if (deriveKey)
            {
                using (var pbkdf2 = new Rfc2898DeriveBytes(passPhrase, salt, Pbkdf2Iterations))
                {
                    return pbkdf2.GetBytes(KeySize);
                }
            }

            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(passPhrase));
            }
        }

        private static string TransformString(Func<string> transform, out string results)
        {
            try
            {
                var value = transform();
                results = string.Empty;
                return value;
            }
            catch (Exception ex)
            {
                results = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The input file is deleted only after the output was written.
        /// </summary>
        private static bool TransformFile(string inFile, string outFile, bool deleteInFile, Func<byte[], byte[]> transform, out string results)
        {
            try
            {
                File.WriteAllBytes(outFile, transform(File.ReadAllBytes(inFile)));
                if (deleteInFile)
                {
                    File.Delete(inFile);
                }
                results = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                results = ex.Message;
                return false;
            }
        }
    }
}
