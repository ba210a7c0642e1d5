/*
 * Secure card reader kinds; None is 0 and so is the default value.
 */
namespace Common.Utilities.Security.Data
{
    internal enum SecureCardReaderType
    {
        None = 0,
        MagTekHid = 1,
        IngenicoRbaTdesDukptHid = 2
    }
}
