/*
 * Signature return form, numbered 0 to 2: a file path, Base64 text, or both.
 */
namespace Common.Utilities.Security.Data
{
    public enum ReturnSignatureFormat
    {
        FilePath = 0,
        Base64 = 1,
        FilePath_And_Base64 = 2
    }
}
