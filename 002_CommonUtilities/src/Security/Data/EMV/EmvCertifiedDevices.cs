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
        IngenicoEmvRba20WithContactless
    }
}
