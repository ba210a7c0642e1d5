namespace Common.Utilities.Security.Data
{
    /// <summary>
    /// Chooses which single piece of card data a call should return.
    /// </summary>
    public enum InternalDataTypeToReturn
    {
        CcNumber,
        ExpMonth,
        ExpYear,
        TrackData,
        Track1,
        Track2,
        Track3,

        // The names the pin pad devices (VelraLio.Hardware.PinPad) ask for the same values by.
        CardNumber = CcNumber,
        Account = CcNumber,
        Pan = CcNumber,
        /// <summary>The PAN the pad builds the PIN block with.</summary>
        HexPanData = CcNumber,
        Track1AccNo = CcNumber,
        Track2AccNo = CcNumber,
        DecryptedSecureCardDataCardNumber = CcNumber,
        ExpirationMonth = ExpMonth,
        Track1ExpMonth = ExpMonth,
        DecryptedSecureCardDataExpirationMonth = ExpMonth,
        ExpirationYear = ExpYear,
        Track2ExpYear = ExpYear,
        DecryptedSecureCardDataExpirationYear = ExpYear,
        CardDataInputData = TrackData,
        TrackDataOnly = TrackData,
        Track1DataInput = Track1,
        DecryptedSecureCardDataTrack1DataProprietary = Track1,
        Track2Data = Track2,
        Track2DataInput = Track2,
        DecryptedSecureCardDataTrack2DataSemantic = Track2,
        Track3DataInput = Track3,
        SecureCardDataTrack3DataSemantic = Track3
    }
}
