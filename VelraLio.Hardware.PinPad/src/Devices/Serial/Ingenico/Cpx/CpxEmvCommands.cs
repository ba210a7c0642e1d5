/*
 * EMV command numbers for the CPX link, each set explicitly; the values are not consecutive and
 * run from 1 to 69.
 */
using System;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum CpxEmvCommands
    {
        //EMV Options
        Version = 1,
        OpenSessionRequest = 2,
        CloseSessionRequest = 3,
        AsyncCommand = 4,
        AsyncAck = 5,
        AsycReportProblem = 6,
        RegisterForAutoInit = 16,
        BinaryMacCalculation = 67,
        BinaryMacVerification = 69
    }
}
