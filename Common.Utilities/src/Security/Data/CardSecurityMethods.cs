/*
 * Ways card data can be protected, implicitly numbered 0 to 3, so DeviceEncrypted is the default
 * value.
 */
namespace Common.Utilities.Security.Data
{
    public enum CardSecurityMethods
    {
        DeviceEncrypted,
        SoftwareEncryted,
        NotEncrypted,
        Unknown
    }
}
