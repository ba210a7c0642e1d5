/*
 * Image format for saved signatures: BMP at 0, the default, or PNG at 1.
 */
namespace Common.Utilities.Security.Data
{
    public enum SignatureFileFormat
    {
        Bmp,
        Png
    }
}
