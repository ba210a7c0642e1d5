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
        Undefined = Unknown,
        UnknownCertifiedDevice = Unknown
    }
}
