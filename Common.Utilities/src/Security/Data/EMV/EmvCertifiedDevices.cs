namespace Common.Utilities.Security.Data.EMV
{
    public enum EmvCertifiedDevices
    {
        Unknown,
        IngenicoIpp320,
        IngenicoIpp320Contactless,
        UsEmvDevice,
        IngenicoEmvRba,
        IngenicoEmvRbaUnattended,
        IngenicoEmvRba20WithContactless,
        /// <summary>CPX pads by EMV kernel (6.5 and 7.0, the latter reporting kernel 0703).</summary>
        Emv65,
        Emv70,
        IngenicoIuc285Us,
        /// <summary>
        /// The devices XpressLink2 gives certification IDs for; FactoryOnly is a device still on
        /// the CA key file it left the factory with.
        /// </summary>
        FactoryOnly,
        Ingenico150,
        Ingenico350,
        Pax900,
        Pre1C3,
        RBA3500
    }
}
