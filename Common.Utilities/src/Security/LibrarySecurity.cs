namespace Common.Utilities.Security
{
	/// <summary>
	/// The password check that unlocks the sensitive-data functions. The password is kept out of
	/// this code base, so no password is accepted here and the functions stay locked.
	/// </summary>
	internal static class LibrarySecurity
	{
		public static bool Authenticate(Helper.SecurityModel model, string internalPassword)
		{
			return false;
		}
	}
}
