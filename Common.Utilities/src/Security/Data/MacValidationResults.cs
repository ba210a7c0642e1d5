/*
 * MAC validation outcomes with fixed codes that are not contiguous. Success is 0, so a default
 * value reads as Success rather than NotValidated, which is -1.
 */
namespace Common.Utilities.Security.Data
{
    public enum MacValidationResults
    {
        Success = 0,
        Unsuccessful = 1,
        WrongPrefix = 5,
        MacDidNotVerify = 7,
        NoMacBlock = 9,
        BadKey = 11,
        MasterKeyLoadFailed = 14,
        WorkingKeyLoadFailed = 16,
        CannotCalculateMac = 21,
        InvalidFieldLength = 23,
        CannotRevertWorkingKeys = 98,
        /// <summary>
        /// No validation has been made yet.
        /// </summary>
        NotValidated = -1

    }
}
