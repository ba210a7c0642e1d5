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
		/// <summary>
		/// Canadian EMV on an Ingenico CPX (Vega) pad, which the Canadian handlers name by the
		/// iPP350; the CPX devices refuse any other model.
		/// </summary>
		Ipp350 = 1,
		/// <summary>
		/// Canadian EMV on a VeriFone Vx pad; the Vx devices refuse any other model.
		/// </summary>
		Vx805 = 2,
		/// <summary>
		/// The model the Canadian no-MAC handler asks for.
		/// </summary>
		ValorV22Plus = 3
	}
}
