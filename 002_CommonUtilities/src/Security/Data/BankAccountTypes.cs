namespace Common.Utilities.Security.Data
{
    /// <summary>
    /// Unknown is -1, so default(BankAccountTypes) is 0, which is not a named value.
    /// </summary>
    public enum BankAccountTypes
    {
        Unknown = -1,
        Checking = 1,
        Savings = 2,
        Default = 3,

        // The names the pin pad devices (VelraLio.Hardware.PinPad) use for the same account types.
        /// <summary>No account type chosen yet.</summary>
        Undefined = Unknown,
        Invalid = Unknown,
        NullEnum = Unknown,
        Chequing = Checking,
        Saving = Savings
    }
}
