/*
 * Gates card-data operations behind a static authentication flag: Authenticate stores the result
 * from LibrarySecurity, and every other public method calls Verify first, which throws
 * UnauthorizedAccessException until an Authenticate call has succeeded.
 */
using Common.Utilities.Helper;
using System;
using System.Runtime.InteropServices;

namespace Common.Utilities.Security
{
	[ComVisible(false)]
	internal static class SensitiveData
	{
		private const string SecureTempId = "XCSECURETEMPID_";

		/// <summary>
		/// Shared process-wide; a later failed Authenticate resets it to false.
		/// </summary>
		private static bool _authenticated;

		public static void Authenticate(SecurityModel model, string internalPassword)
		{
			_authenticated = LibrarySecurity.Authenticate(model, internalPassword);
		}

		#region Sensitive Data Functions

		internal static void Verify()
		{
			if (!_authenticated) throw new UnauthorizedAccessException();
		}

#pragma warning disable 219

		public static bool SaveData(string account, string track, string expYYMM, string cvv, out string secureTempId)
		{
			// After the check, reports false with an empty id.
			Verify();
			secureTempId = String.Empty;
			return false;
		}

		public static bool GetDataWithId(string id, out string account, out string track, out string expYYMM, out string cvv, bool deleteAfterRetrieving)
		{
			// Outputs are all empty and the result is false regardless of id.
			Verify();
			account = String.Empty;
			track = String.Empty;
			expYYMM = String.Empty;
			cvv = String.Empty;
			return false;
		}

		public static bool GetDataWithMaskedCC(string maskedCC, string expYYMMForLookup, out string account, out string track, out string expYYMM, out string cvv, bool deleteAfterRetrieving)
		{
			Verify();
			account = String.Empty;
			track = String.Empty;
			expYYMM = String.Empty;
			cvv = String.Empty;
			return false;
		}

		public static bool IsSecureTempId(string id)
		{
			Verify();
			// Matches the marker anywhere in the id, not only as a prefix.
			return id.Contains(SecureTempId);
		}

#pragma warning restore 219

		#endregion        
	}
}
