using System;


namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    /// <summary>
    /// The values are character codes, so a status character received from the device can be cast
    /// straight to this enum. The digits '0' to '8' come first, then the letters 'G' and 'H', with
    /// no letters in between.
    /// </summary>
    internal enum SmartCardReport
    {
        /// <summary>
        /// Command Successful
        /// </summary>
        Ok = '0',
        /// <summary>
        /// Smart Card Removed
        /// </summary>
        SmartCardRemoved = '1',
        /// <summary>
        /// Write Or Comparison Error
        /// </summary>
        WriteOrComparisonError = '2',
        /// <summary>
        /// Electrical Prompt
        /// </summary>
        ElectricalPrompt = '3',
        /// <summary>
        /// Communication Error
        /// </summary>
        CommunicationError = '4',
        /// <summary>
        /// Asynchronous Smart Card
        /// </summary>
        AsyncSmartCard = '5',
        /// <summary>
        /// Unknown Character Format
        /// </summary>
        UnknownCharFormat = '6',
        /// <summary>
        /// Synchronous Smart Card
        /// </summary>
        SyncSmartCard = '7',
        /// <summary>
        /// No communication taking place from the IC Card to the Canal 2 port used by the application. 
        /// Try the command again after a pause.
        /// </summary>
        NoCommFromCard = '8',
        /// <summary>
        /// Problem during a Power On
        /// </summary>
        ProblemDuringPowerOn = 'G',
        /// <summary>
        /// The physical part of the IC Card interface is not working properly.
        /// </summary>
        PhysicalProblemWithIccInterface = 'H'
    }
}
