namespace VelraLio.Hardware.PinPad.Emv
{
	/// <summary>
	/// The EMV tables structures all reference this enumeration when they inherit the EmvTable base class.
	/// This is used in some of the structures that interoperate with one dimentional arrays of TLVs that
	/// have extra information on a per TLV basis.
	/// </summary>
	internal enum EmvTables
	{
		/// <summary>
		/// Legacy table structure.
		/// </summary>
		EST = 1,
		/// <summary>
		/// Legacy table structure.
		/// </summary>
		MVT = 2,
		/// <summary>
		/// Legacy table structure.
		/// </summary>
		EEST = 3,
		/// <summary>
		/// Legacy table structure.
		/// </summary>
		EMVT = 4
	}
}
