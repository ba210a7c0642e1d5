// Stand-in for MagTek's IPADLib (the .NET/COM library for the IPAD SC and DynaPro SC USB pin
// pads), which is not served here and needs the device: no MagTek pad is ever found
// (DeviceManager.FindIPAD gives null), and an IPAD handle refuses to connect.
using System;

namespace IPADLib
{
    public enum IPADStatus
    {
        SUCCESS,
        BUSY,
        TIMEDOUT,
        CANCELLED,
        NO_DATA,
        NO_DEVICE
    }

    public enum Buzzer
    {
        NoBuzzer,
        BuzzerLow,
        BuzzerHigh
    }

    public enum PinMsg
    {
        DEBIT_PIN
    }

    public enum DisplayMsg
    {
        IDLE
    }

    public enum CardMsg
    {
        CREDIT_DEBIT_MSR
    }

    public enum FunctionKey
    {
        CREDIT,
        DEBIT
    }

    /// <summary>Finds an attached pad by its HID path.</summary>
    public class DeviceManager
    {
        /// <summary>No MagTek pad is attached here: always null.</summary>
        public string FindIPAD()
        {
            return null;
        }
    }

    public class CardData
    {
        public byte[] KSN = new byte[0];
        public byte[] Track1 = new byte[0];
        public byte[] Track2 = new byte[0];
        public byte[] Track3 = new byte[0];
        public byte[] EncTrack1 = new byte[0];
        public byte[] EncTrack2 = new byte[0];
        public byte[] EncTrack3 = new byte[0];
    }

    public class CardRequestCompleteEventArgs : EventArgs
    {
        public IPADStatus OpStatus;
        public CardData card = new CardData();
    }

    public class PINRequestCompleteEventArgs : EventArgs
    {
        public IPADStatus OpStatus;
        public byte[] KSN = new byte[0];
        public byte[] EPB = new byte[0];
    }

    public class GetKeyCompleteEventArgs : EventArgs
    {
        public IPADStatus OpStatus;
        public FunctionKey key;
    }

    public class SignatureCaptureCompleteEventArgs : EventArgs
    {
        public IPADStatus OpStatus;
        public byte[] buffer = new byte[0];
    }

    public delegate void CardRequestCompleteEventHandler(object sender, CardRequestCompleteEventArgs e);
    public delegate void PINRequestCompleteEventHandler(object sender, PINRequestCompleteEventArgs e);
    public delegate void GetKeyCompleteEventHandler(object sender, GetKeyCompleteEventArgs e);
    public delegate void SignatureCaptureCompleteEventHandler(object sender, SignatureCaptureCompleteEventArgs e);

    /// <summary>
    /// One pad handle. With no device, Connect throws; every request throws until a pad is
    /// connected, so no completion event is ever raised.
    /// </summary>
    public class IPAD
    {
        private bool _connected;

        public event CardRequestCompleteEventHandler CardRequestCompleteEvent;
        public event PINRequestCompleteEventHandler PINRequestCompleteEvent;
        public event GetKeyCompleteEventHandler GetKeyCompleteEvent;
        public event SignatureCaptureCompleteEventHandler SignatureCaptureCompleteEvent;

        public void Connect(string path)
        {
            throw new InvalidOperationException("No MagTek device at " + path);
        }

        public void Close()
        {
            _connected = false;
        }

        public IPADStatus GetStatus()
        {
            return Check();
        }

        public void Display(byte timeout, DisplayMsg message)
        {
            Check();
        }

        public void RequestCard(byte timeout, CardMsg message, Buzzer tone)
        {
            Check();
        }

        public void RequestPIN(byte timeout, PinMsg message, byte minLength, byte maxLength, Buzzer tone, byte option)
        {
            Check();
        }

        public void RequestSig(byte timeout, Buzzer tone)
        {
            Check();
        }

        public void RequestManualCardData(byte timeout, byte option, Buzzer tone)
        {
            Check();
        }

        public void SelectCreditDebit(byte timeout, Buzzer tone)
        {
            Check();
        }

        public void CancelOperation()
        {
            Check();
        }

        public void EndSession()
        {
            Check();
        }

        private IPADStatus Check()
        {
            if (!_connected)
                throw new InvalidOperationException("No MagTek device connected");
            return IPADStatus.SUCCESS;
        }
    }
}
