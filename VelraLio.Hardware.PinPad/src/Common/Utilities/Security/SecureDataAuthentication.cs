/*
 * Produces and checks a short-lived key: the uppercase hex of an HMAC-SHA512 over a fixed 20-byte
 * base key followed by the 8 bytes of a timestamp's ticks. That same combined array also serves as
 * the HMAC key. GenerateKey and ValidateKey both go through GenerateHash. A key therefore
 * validates only when the checker passes the exact same DateTime and runs no earlier than that
 * time and at most two seconds after it. Intermediate byte arrays are overwritten with random
 * bytes once hashing finishes.
 */
namespace Common.Utilities.Security
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;

    internal static class SecureDataAuthentication
    {
        /// <summary>
        /// These letter bytes are only building blocks; the order GetBaseKey puts them in defines
        /// the base key.
        /// </summary>
        private const byte Base1 = (byte) 'A';
        private const byte Base2 = (byte) 'B';
        private const byte Base3 = (byte) 'C';
        private const byte Base4 = (byte) 'D';
        private const byte Base5 = (byte) 'E';
        private const byte Base6 = (byte) 'F';
        private const byte Base7 = (byte) 'G';
        private const byte Base8 = (byte) 'H';
        private const byte Base9 = (byte) 'I';
        private const byte Base10 = (byte) 'J';
        private const byte Base11 = (byte) 'K';
        private const byte Base12 = (byte) 'L';
        private const byte Base13 = (byte) 'M';
        private const byte Base14 = (byte) 'N';
        private const byte Base15 = (byte) 'O';
        private const byte Base16 = (byte) 'P';
        private const byte Base17 = (byte) 'Q';
        private const byte Base18 = (byte) 'R';
        private const byte Base19 = (byte) 'S';
        private const byte Base20 = (byte) 'T';

        internal static string GenerateKey(DateTime validatorDate)
        {
            return GenerateHash(validatorDate);
        }

        /// <summary>
        /// Returns false for a blank key, for a local clock outside the window, or when the hash
        /// cannot be computed. Otherwise it compares with case-sensitive ordinal equality, so only
        /// uppercase hex can match.
        /// </summary>
        internal static bool ValidateKey(string key, DateTime validatorDate)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            // Example: with validatorDate at 10:00:00.000, checks from 10:00:00.000 through
            // 10:00:02.000 pass this test, and 10:00:02.001 returns false here.
            if (DateTime.Now > validatorDate.AddSeconds(2))
            {
                return false;
            }

            if (DateTime.Now < validatorDate)
            {
                return false;
            }

            // The hash is recomputed from the caller's date, so generator and checker must agree
            // on its Ticks exactly.
            var compareKey = GenerateHash(validatorDate);
            if (string.IsNullOrWhiteSpace(compareKey))
            {
                return false;
            }

            return key == compareKey;
        }

        /// <summary>
        /// Builds a new 20-byte array on every call, so GenerateHash can scrub it without affecting
        /// later calls. The null result is reached only if all elements were equal, which these
        /// distinct letters are not.
        /// </summary>
        private static byte[] GetBaseKey()
        {
            var baseKey = new[] {
                Base5,
                Base17,
                Base11,
                Base6,
                Base7,
                Base20,
                Base19,
                Base1,
                Base2,
                Base3,
                Base8,
                Base9,
                Base10,
                Base15,
                Base18,
                Base13,
                Base14,
                Base16,
                Base12,
                Base4
            };

            // We need at least two different values 
            if (baseKey.Distinct().Count() > 1)
            {
                return baseKey;
            }

            return null;
        }

        /// <summary>
        /// Returns 128 uppercase hex characters (64 hash bytes, two characters each), or null if
        /// the base key is missing or any step throws.
        /// </summary>
        private static string GenerateHash(DateTime validatorDate)
        {
            string result = null;

            byte[] baseKey = null;
            byte[] validatorDateBytes = null;
            byte[] cryptoKeyBytes = null;
            byte[] hashResultBytes = null;

            try
            {
                baseKey = GetBaseKey();
                if (baseKey == null)
                {
                    return null;
                }

                // Parse the DateTime validator as bytes.
                validatorDateBytes = BitConverter.GetBytes(validatorDate.Ticks);

                // First we need to make sure we have the keys in a byte array
                cryptoKeyBytes = new byte[baseKey.Length + validatorDateBytes.Length];
                Buffer.BlockCopy(baseKey, 0, cryptoKeyBytes, 0, baseKey.Length);
                Buffer.BlockCopy(validatorDateBytes, 0, cryptoKeyBytes, baseKey.Length, validatorDateBytes.Length);

                using (var crypto = new HMACSHA512(cryptoKeyBytes))
                {
                    // The message hashed is the same array used as the HMAC key.
                    hashResultBytes = crypto.ComputeHash(cryptoKeyBytes);

                    foreach (var hashByte in hashResultBytes)
                    {
                        // result starts as null, and concatenating onto null acts like an empty
                        // string, so the first byte yields two characters.
                        result += hashByte.ToString("X2");
                    }

                    return string.IsNullOrWhiteSpace(result) ? null : result;
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // finally runs after the return value is set, and scrubbing the arrays does not
                // change the returned string.
                Clear(ref baseKey);
                Clear(ref validatorDateBytes);
                Clear(ref cryptoKeyBytes);
                Clear(ref hashResultBytes);
            }
        }

        /// <summary>
        /// Overwrites the contents with pseudo-random bytes, then clears the caller's reference
        /// through ref. Null or empty arrays are left untouched.
        /// </summary>
        private static void Clear(ref byte[] bytes)
        {
            if (bytes == null || !bytes.Any())
            {
                return;
            }

            var random = new Random();
            random.NextBytes(bytes);
            bytes = null;
        }
    }
}
