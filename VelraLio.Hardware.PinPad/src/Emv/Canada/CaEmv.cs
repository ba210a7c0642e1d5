/*
 * Canadian forms of the shared EMV types: parameters add Mid and a POS sequence number, and
 * processor responses add MAC, balance-encryption and field, PIN and MAC key strings, with flags
 * marking which keys are new.
 */
using System.Runtime.Remoting;
using Common.Utilities.Security.Data.EMV;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Emv.Canada
{
   class CaEmvParameters : EmvParameters
   {

      public string Mid;
      public string PosSequenceNo;
   }


   class CaEmvProcessorResponse: EmvProcessorResponse
   {
      public string MacValue;  
      public string BalanceEncryption;   
      public string FieldKey;   
      public string PinKey;   
      public string MacKey;   
      public string PosSequenceNo;  
      public bool NewMacKey; 
      public bool NewFieldKey;  
      public bool NewPinKey; 
   }
}
