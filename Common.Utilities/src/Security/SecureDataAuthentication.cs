/*
 * Produces and checks time-bound keys: both public methods go through GenerateHash, which
 * HMAC-SHA512 hashes the base key bytes followed by the timestamp's ticks, so a key matches only
 * for the identical DateTime checked within two seconds after it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Common.Utilities.Security
{
	internal static class SecureDataAuthentication
	{
		private const string BaseKey = "BASE-KEY-PLACEHOLDER";

		internal static string GenerateKey(System.DateTime validatorDate)
		{
			return GenerateHash(validatorDate);
		}

		internal static bool ValidateKey(string key, System.DateTime validatorDate)
		{
			if (String.IsNullOrWhiteSpace(key)) return false;
			// Valid window is validatorDate to two seconds later; a date of 10:00:00 checked at
			// 10:00:03 fails.
			if (DateTime.Now > validatorDate.AddSeconds(2)) return false;
			if (DateTime.Now < validatorDate) return false;

			var newKey = GenerateHash(validatorDate);

			if (String.IsNullOrWhiteSpace(newKey)) return false;

			return key == newKey;
		}

		private static byte[] GetBaseKey()
		{
			var key = System.Text.Encoding.ASCII.GetBytes(BaseKey);
			// Fewer than two distinct bytes yields null, making every hash and validation fail.
			if (key.Distinct().Count() > 1) return key;
			return null;
		}

		private static string GenerateHash(System.DateTime validatorDate)
		{
			string hashedString = null;
			byte[] baseKey = null;
			byte[] baseValue = null;
			byte[] baseCombined = null;
			byte[] newHash = null;
			try
			{
				baseKey = GetBaseKey();
				if (baseKey == null) return null;
				baseValue = BitConverter.GetBytes(validatorDate.Ticks);
				baseCombined = new byte[baseKey.Length + baseValue.Length];
				System.Buffer.BlockCopy(baseKey, 0, baseCombined, 0, baseKey.Length);
				System.Buffer.BlockCopy(baseValue, 0, baseCombined, baseKey.Length, baseValue.Length);
				// The combined buffer is both HMAC key and message; the 64-byte digest becomes 128
				// uppercase hex characters.
				using (var hash = new HMACSHA512(baseCombined))
				{
					newHash = hash.ComputeHash(baseCombined);
					foreach (var t in newHash)
					{
						hashedString += t.ToString("X2");
					}
					if (String.IsNullOrWhiteSpace(hashedString)) return null;
					return hashedString;
				}
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				// Scrubs buffers on every exit, including early returns and exceptions.
				Clear(ref baseKey);
				Clear(ref baseValue);
				Clear(ref baseCombined);
				Clear(ref newHash);
			}
		}

		private static void Clear(ref byte[] bytes)
		{
			if (bytes == null || !bytes.Any()) return;
			new Random().NextBytes(bytes);
			bytes = null;
		}
	}
}
