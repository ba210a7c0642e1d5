using System;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Several names share one value: YesNoHeaderText, YesNoLongHeaderText and TipPromptText are
    /// all 2. Because of this, converting 2 back to a name is ambiguous, and a switch over these
    /// members cannot list all three as separate cases.
    /// </summary>
    enum RbaVariable
    {
        /// <summary>
        /// Header Text for the Custom Logo Display
        /// </summary>
        CustomLogoHeaderText = 1,
        /// <summary>
        /// Header Text for the Yes/No Display
        /// </summary>
        YesNoHeaderText = 2,
        /// <summary>
        /// Header Text for the Yes/No Long Display
        /// </summary>
        YesNoLongHeaderText = 2,
        /// <summary>
        /// Header Text for the Custom Message Display
        /// </summary>
        CustomMessageHeaderText = 3,
        /// <summary>
        /// Header Text for the Custom Message Small Display
        /// </summary>
        CustomMessageSmallHeaderText = 4,
        /// <summary>
        /// Body Text for the Custom Message Display
        /// </summary>
        CustomMessageText = 5,
        /// <summary>
        /// Body Text for the "Tip Prompt"
        /// </summary>
        TipPromptText = 2,
        /// <summary>
        /// This is the "cash back other" message
        /// </summary>
        CashBackOtherMessage = 18,
        /// <summary>
        /// The swipe prompt for the "magtek dynapro transparent"
        /// </summary>
        SwipeMessage = 19,
        /// <summary>
        /// This is Line1 of the card swpe prompt
        /// </summary>
        CardSwipePromptLine1 = 20,
        /// <summary>
        /// This is Line2 of the Card Swipe prompt
        /// </summary>
        CardSwipePromptLine2 = 21,
        /// <summary>
        /// Edge 3.0, this is an enhanced custom message prompt
        /// </summary>
        Message = 22,
        /// <summary>
        /// Version of the device forms on the device.
        /// </summary>
        DeviceFormsVersion = 24,
        /// <summary>
        /// EmvCapkVersion as stored in device form tags 5 through 12.
        /// </summary>
        EmvCapkVersion = 25, //lg-neutral: IGNORE
        /// <summary>
        /// The Contactless application id the device will respond with.
        /// </summary>
        ContactlessMagstripeApplicationId = 605, // lg-neutral: IGNORE
        /// <summary>
        /// The Contactless emulation type for a magstripe card interaction.
        /// </summary>
        ContactlessMagstripeDeviceType = 606, // lg-neutral: IGNORE
        /// <summary>
        /// Total transactin amount for the current transaction session.
        /// </summary>
        TotalTransactionAmount = 6, // lg-neutral: IGNORE
        /// <summary>
        /// The language that the device is currently using to display messages.
        /// </summary>
        CurrentLanguage = 410,      // lg-neutral: IGNORE
        /// <summary>
        /// The PIN Pad date in the format YYMMDD
        /// </summary>
        TimeOnPinPadDevice = 201,   // lg-neutral: IGNORE
        /// <summary>
        /// Define the number of seconds to wait before the device reboots.
        /// This must be in the Primary (Active) section.
        /// </summary>
        SecondsUntilReboot = 500    // lg-neutral: IGNORE
    }
}
