using System;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad
{
    /// <summary>
    /// Workaround to circumvent inability to expose internal methods directly.
    /// Class needs to be in same assembly.
    /// </summary>
    internal static class SecureCardDataInternalValueUtility
    {
        /// <summary>
        /// ONLY USE THIS AS INTERNAL METHOD.
        /// Do not expose method externally as it defeats the purpose of SecureData.
        /// </summary>
        /// <returns></returns>
        internal static SensitiveString GetValue(InternalDataTypeToReturn dataType, SecureCardData card)
        {
            // A null card returns null instead of throwing. One DateTime.Now read feeds both the
            // key and the time passed with it.
            if (card == null)
            {
                return null;
            }
            var time = DateTime.Now;
            return card.GetInternalValue( dataType, SecureDataAuthentication.GenerateKey(time), time);
        }
    }
}
