namespace VelraLio.Hardware.PinPad.Emv
{
	/// <summary>
	/// These are the EMV models that are available.  This is used to set how
	/// much human interaction is required of a consumer when making a purchase
	/// or refund.
	/// 
	/// The current version of XWeb does not support this attribute, however it
	/// has been added to later development of the VelraLio Edge 1.0 solution.
	/// </summary>
	public enum EmvModel
	{
		/// <summary>
		/// In this model the consumer will be required to insert a chip card
		/// into the device and remove it upon request.  This will require
		/// several button presses and response to displayed messages.
		/// </summary>
		ChipAndPin = 0,
	}
}
