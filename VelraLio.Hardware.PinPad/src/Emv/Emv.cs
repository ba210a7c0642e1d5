/*
 * Shared EMV data types: a serializable card-side result holding a result code, processor-script
 * flags and the final card data; the parameters a device operation starts from, extending
 * DeviceParameters; and the processor's reply with its host decision and EMV tag values. The
 * Canada and Us types derive from the last two.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Common.Utilities.Utilities;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Emv
{
	[DataContract]
	public class EmvCardResponse
	{
		[DataMember]
		public string ResultCode;         

		[DataMember]
		public string ExtendedDescription; 

		[DataMember]
		public bool ReceivedProcessorScript71;
		public bool LoadedProcessorScript71;

		[DataMember]
		public bool ReceivedProcessorScript72;
		[DataMember]
		public bool LoadedProcessorScript72;

		//Use this to parse the rest of the response
		[DataMember]
		public EmvCardData FinalCardData = null;
	}

	/// <summary>
	/// Fallback, keyed fallback, contactless and amount confirmation are all on unless a caller
	/// turns them off.
	/// </summary>
	public class EmvParameters : DeviceParameters
	{
		public bool AllowFallback = true;
		public bool AllowKeyedFallback = true;
		public bool AllowContactless = true; // Backwards compatibility switch.
		public bool ConfirmAmountEnabled = true;
		public EmvModel Model;
		public Languages Language;
		public int TransactionSequenceCounter;
	}

	public class EmvProcessorResponse
	{
		public HostDecision Decision;  
		public string EncryptedCardData;   
		public string IsoResponseCode;  
		public string BankResponseCode; 

		public string TransactionDate;  
		public string TransactionTime;  
		public string ApprovalCode;     
		public TransactionTypes TransactionType;  
		public string ResponseCode;     
		public string PosSequenceNumber;  
		/// <summary>
		/// Starts empty rather than null, so callers can add or look up tags straight away.
		/// </summary>
		public Dictionary<EmvTags, byte[]> Tags = new Dictionary<EmvTags, byte[]>();
	}
}
