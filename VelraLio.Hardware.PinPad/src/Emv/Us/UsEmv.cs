/*
 * US forms of the shared EMV parameter and response types; both add nothing and inherit every
 * member.
 */
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Emv.Us
{
    class UsEmvParameters : EmvParameters
    {
    }

    class UsEmvProcessorResponse : EmvProcessorResponse
    {
    }
}
