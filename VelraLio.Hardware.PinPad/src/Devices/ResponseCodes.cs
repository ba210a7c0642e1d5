namespace VelraLio.Hardware.PinPad.Devices
{
	/// <summary>
	/// Defines the response code of a low level command.
	/// </summary>
	public enum ResponseCodes
	{
		/// <summary>
		/// The operation was successful.
		/// </summary>
		Success							=  0,
		/// <summary>
		/// The requested feature is not supported by the device.
		/// </summary>
		NotSupportedByDevice			=  1,
		/// <summary>
		/// The device could not be communicated with.
		/// </summary>
		CommunicationError				=  2,
		/// <summary>
		/// The operation has been cancelled.
		/// </summary>
		Cancelled						=  3,
		/// <summary>
		/// Something happened inside of the device that caused a failure.
		/// </summary>
		Failure							=  4,
		/// <summary>
		/// The requested device is not configured in the system (such as not existing in the database).
		/// </summary>
		NoDeviceConfigured				=  5,
		/// <summary>
		/// The specified device is not configured properly within the system.
		/// </summary>
		DeviceNotConfigured				=  6,
		/// <summary>
		/// The device had an issue while initializing.
		/// </summary>
		DeviceInitError					=  7,
		/// <summary>
		/// The type of card presented is unsupported by this version of the system.
		/// </summary>
		InvalidCardType					=  8,
		/// <summary>
		/// The specified credit card number is not a valid number.
		/// </summary>
		InvalidCardNumber				=  9,
		/// <summary>
		/// The provided amount is not supported/allowed by the system for the specified transaction.
		/// </summary>
		InvalidAmount					= 10,
		/// <summary>
		/// The provided track 2 data is invalid.  This function is unused as far as Edge 1.0 is concerned.
		/// </summary>
		InvalidTrack2					= 11,
		/// <summary>
		/// The host rejected the transaction, the PIN pad device should be placed in offline mode.
		/// </summary>
		Decline							= 12,
		/// <summary>
		/// There was an error reading the chip.
		/// </summary>
		ErrorReadingChip				= 13,
		/// <summary>
		/// An empty candidate list was sent to the pinpad.
		/// </summary>
		CandidateListEmpty				= 14,
		/// <summary>
		/// There is no card present.
		/// </summary>
		NoCardPresent					= 15,
		/// <summary>
		/// The PIN pad timed out.
		/// </summary>
		TimeOut							= 16,
		/// <summary>
		/// The PC did not accept the transaction that the PIN pad accepted.
		/// </summary>
		PcCancelled						= 17,
		/// <summary>
		/// Sent and received MAC data did not match.
		/// </summary>
		MacFailure						= 18,
		/// <summary>
		/// The card specified is blocked.
		/// </summary>
		CardBlocked						= 19,
		/// <summary>
		/// The card does not support contactless, dip and MSR card
		/// </summary>
		FallBackFromContactless         = 20,
		/// <summary>
		/// The device failed to Perform Complete Communications with the gateway.
		/// </summary>
		DeviceUpdateRequired            = 21,
		/// <summary>
		/// The device detected a card attempting to communicate with it from an invalid distance.
		/// </summary>
		OutOfRange                      = 22,
		/// <summary>
		/// There was an error reading the card while attempting to process a tap.
		/// </summary>
		ErrorReadingTap                 = 23,
		/// <summary>
		/// The PIN pad does not have all the required field to complete the requested operation.
		/// </summary>
		MissingRequiredField			= 100,
		/// <summary>
		/// The PIN pad device had an issues with the format of the data.
		/// </summary>
		ImproperDataFormat				= 101,
		/// <summary>
		/// The device responded that it will not Perform Commands until the update is completed.
		/// </summary>
		DeviceUpdateInProgress          = 102,
		/// <summary>
		/// We have a card inserted in the device and they've just asked for a payment command with a PAN or Track
		/// This is asking them to remove their card so we can process a swipe request.
		/// </summary>
		ErrorReadingSwipe               = 103,
		/// <summary>
		/// The device failed to download software updates due to a flash signature error.
		/// </summary>
		DeviceDowngradeRequired         = 104,
		/// <summary>
		/// There was not enough cash in the salse transaction for the cash back request.
		/// </summary>
		CashBackError					= 105,
		CardReadError,
		CardReadNotCompleted,
		DataNotAvailable,
		EXCEPTION,
		EmvDeclined,
		EmvOnline,
		HostDeclined,
		InvalidData,
		InvalidResponseFromDevice,
		LookupFailure,
		MSDRead,
		SwipeConflict,
		TipNotSupported,
		Unsupported,
		ValidationFailed,
		WritingConfigurationFailure,
	}
}
