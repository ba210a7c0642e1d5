using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utilities.Security
{
	/// <summary>
	/// Encrypts account data with the gateway's RSA public key, given as the hex text of its
	/// modulus (public exponent 65537), and hands back the cipher text as hex.
	/// </summary>
	internal static class RsaEncryption
	{
		private static readonly byte[] PublicExponent = { 0x01, 0x00, 0x01 };

		/// <summary>
		/// False, with an empty result, when the modulus is missing or not a usable key.
		/// </summary>
		public static bool EncryptData(string data, string modulus, out string hexEncodedData)
		{
			hexEncodedData = string.Empty;
			try
			{
				using (var rsa = new RSACryptoServiceProvider())
				{
					rsa.ImportParameters(new RSAParameters { Modulus = Utilities.StringUtilities.GetBytesFromHexString(modulus), Exponent = PublicExponent });
					hexEncodedData = Utilities.StringUtilities.GetHexString(rsa.Encrypt(Encoding.UTF8.GetBytes(data), false));
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
