using System;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    enum RbaStatus
    {
        /// <summary>
        /// -1 is the local marker for a status query that failed, so it never collides with a
        /// status value the device reports.
        /// </summary>
        ErrorGettingStatus = -1,
        /// <summary>
        /// Offline
        /// </summary>
        Offline = 0,
        /// <summary>
        /// Slide Insert Tap Card
        /// </summary>
        SlideInsertTapCard = 1,
        /// <summary>
        /// Transaction Type
        /// </summary>
        TransactionType = 2,
        /// <summary>
        /// Enter Pin
        /// </summary>
        EnterPin = 3,
        /// <summary>
        /// Amount
        /// </summary>
        Amount = 4,
        /// <summary>
        /// Processing
        /// </summary>
        Processing = 5,
        /// <summary>
        /// Approved/ Decline
        /// </summary>
        ApprovedDeclined = 6,
        /// <summary>
        /// Please Sign
        /// </summary>
        PleaseSign = 10,
        /// <summary>
        /// Sign Accepted
        /// </summary>
        SignatureAccepted = 11,
        /// <summary>
        /// Card Input Capture
        /// </summary>
        CardInputCapture = 12,
        /// <summary>
        /// Card Input Data Available
        /// </summary>
        CardInputDataAvailable = 13,
        /// <summary>
        /// Select Language
        /// </summary>
        SelectLanguage = 14,
        /// <summary>
        /// Advertising
        /// </summary>
        Advertising = 15,
        /// <summary>
        /// Menu
        /// </summary>
        Menu = 16,
        /// <summary>
        /// Text Box
        /// </summary>
        Textbox = 17,
        /// <summary>
        /// EMV
        /// </summary>
        EMV = 18,
        /// <summary>
        /// Wic dispensing
        /// </summary>
        WIC = 19,
        /// <summary>
        /// Smart Card
        /// </summary>
        SmartCard = 20,
        /// <summary>
        /// The device is in an idle state
        /// </summary>
        Idle = 99
    }
}
