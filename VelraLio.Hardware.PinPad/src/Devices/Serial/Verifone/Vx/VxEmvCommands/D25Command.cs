/*
 * Builds the D25 command of four on/off options (Visa debit opt-out, MSD contactless, PDOL support
 * and ValueLink support) plus a reserved block. Initialize starts a new DataElements list and
 * writes each bool as a "1" or "0" character into its one-byte field. It then writes twelve '0'
 * characters into the reserved field. No input can fail validation, so false comes only from an
 * exception.
 */
using System.Collections.Generic;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class D25Command : BaseCommand
    {
        private readonly byte[] _visaDebit = new byte[1]; //1             
        private readonly byte[] _msdContactless = new byte[1]; //1             
        private readonly byte[] _pdolSupport = new byte[1]; //1             
        private readonly byte[] _valueLinkSupport = new byte[1]; //1           
        /// <summary>
        /// Twelve reserved bytes, which Initialize always fills with zeros.
        /// </summary>
        private readonly byte[] _reservedForFutureUse = new byte[12]; //12          

        public D25Command()
        {
            Initialized = false;            
            Command = "D25";                                      
        }

        public bool Initialize(bool visaDebitOptOut, bool msdContactless, bool pdolSupport, bool valueLinkSupport)
        {
            Initialized = false;

            try
            {
                // A fresh list keeps repeated calls from duplicating fields; the Add order below
                // is the wire order.
                DataElements = new List<byte[]>();

                SetVisaOptOut(visaDebitOptOut);
                DataElements.Add(_visaDebit);
                SetMsdContactless(msdContactless);
                DataElements.Add(_msdContactless);
                SetPdolSupport(pdolSupport);
                DataElements.Add(_pdolSupport);
                SetValueLinkSupport(valueLinkSupport);
                DataElements.Add(_valueLinkSupport);
                // The reserved value is twelve '0' characters, matching the twelve-byte field.
                SetRfu("000000000000");
                DataElements.Add(_reservedForFutureUse);

                Initialized = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A true opt-out writes "1". The other three setters follow the same rule: true gives "1"
        /// and false gives "0".
        /// </summary>
        private void SetVisaOptOut(bool value)
        {
            if (value)
            {
                Utility.SetStringValue("1", _visaDebit);
            }
            else
            {
                Utility.SetStringValue("0", _visaDebit);
            }
        }

        private void SetMsdContactless(bool value)
        {            
            if (value)
            {
                Utility.SetStringValue("1", _msdContactless);
            }
            else
            {                
                Utility.SetStringValue("0", _msdContactless);
            }
        }

        private void SetPdolSupport(bool value)
        {
            if (value)
            {
                Utility.SetStringValue("1", _pdolSupport);
            }
            else
            {                
                Utility.SetStringValue("0", _pdolSupport);
            }
        }

        private void SetValueLinkSupport(bool value)
        {
            if (value)
            {
                Utility.SetStringValue("1", _valueLinkSupport);
            }
            else
            {
                Utility.SetStringValue("0", _valueLinkSupport);
            }
        }
        /// <summary>
        /// Only called with the fixed zero string from Initialize.
        /// </summary>
        private void SetRfu(string value)
        {
            Utility.SetStringValue(value, _reservedForFutureUse);
        }
    }
}
