/*
 * Builds the C30 command buffer that starts an EMV transaction on the pin pad. Initialize
 * validates its inputs, then assembles a GenericCommand field by field: header byte, quick chip
 * flag, current local date and time in BCD, and language. For contactless it also adds the amount
 * and a refund marker. GetBuffer only returns that assembled buffer, so Initialize must succeed
 * first.
 */
using System;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class C30Command : BaseCommand
    {
        private GenericCommand _rec;

        public C30Command()
        {
            Initialized = false;
            Command = "C30";            
                        
        }

        /// <summary>
        /// Throws MissingFieldException until a successful Initialize has built _rec.
        /// </summary>
        public override byte[] GetBuffer()
        {
            if (!Initialized)
            {
                throw new MissingFieldException();
            }

            return _rec.GetBuffer(); 
        }
        public bool Initialize(int timeout, Languages language, TransactionTypes tranType, int amount, bool contactless)
        {
            Initialized = false;

            // validate inputs
            try
            {
                //timeout rang is 0 - 999   
                if (timeout < 0 || timeout > 999)
                {
                    return false;
                }

                // Only these credit types, debit refund and the zero enum value are accepted;
                // every other type fails before any data is built.
                if (!(tranType == TransactionTypes.CreditAuth ||
                      tranType == TransactionTypes.CreditPurchase ||
                      tranType == TransactionTypes.CreditRefund ||
                      tranType == TransactionTypes.CreditOfflineCapture ||
                      tranType == 0 ||
                      tranType == TransactionTypes.DebitRefund))
                {
                    return false;
                }

                if (amount < 0)
                {
                    return false;
                }

                // initialize data
                _rec = new GenericCommand("C30", "C1");

                _rec.Add((byte)0x78); // data field header
                _rec.Add((byte)1); // Probe QuickChip Flag - 0 = disable, 1 = enable

                var now = DateTime.Now;

                // Two decimal digits parsed as hex give their BCD byte: a minute of "47" becomes
                // 0x47, not 47 decimal.
                _rec.Add(new [] { (byte)int.Parse(now.ToString("yy"), System.Globalization.NumberStyles.HexNumber), // YY in bcd
                    (byte)int.Parse(now.ToString("MM"), System.Globalization.NumberStyles.HexNumber),  // MM in bcd
                    (byte)int.Parse(now.ToString("dd"), System.Globalization.NumberStyles.HexNumber)}); // DD in bcd

                _rec.Add(new [] { (byte)int.Parse(now.ToString("HH"), System.Globalization.NumberStyles.HexNumber), // HH in bcd
                    (byte)int.Parse(now.ToString("mm"), System.Globalization.NumberStyles.HexNumber), // MM in bcd
                    (byte)int.Parse(now.ToString("ss"), System.Globalization.NumberStyles.HexNumber)}); // SS in bcd

                _rec.Add(0);
                // Any language other than Spanish is sent as English.
                if (language == Languages.Spanish)
                {
                    _rec.Add((byte)'2');  // language 2 = Spanish
                }
                else
                {
                    _rec.Add((byte)'1');  // language 1 = English
                }
                _rec.AddEmpty();

                //amount and TransType for contactless only
                if (contactless)
                {
                    _rec.Add(amount);
                    _rec.Add(0);                                        
                    // Refunds insert a 0x20 type byte before the final zero byte; other accepted
                    // types go straight to the zero byte.
                    if (tranType == TransactionTypes.CreditRefund ||
                        tranType == TransactionTypes.DebitRefund)
                    {
                        _rec.Add((byte)0x20);
                    }
                    _rec.Add((byte)0);
                }

                Initialized = true;
                return true;
            }
            catch
            {
                // A parse or build exception leaves Initialized false.
                return false;
            }
        }
    }
}
