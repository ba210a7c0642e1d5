namespace Common.Utilities.Utilities
{
    /// <summary>
    /// The numbers start at 1, so 0 is not a named value.
    /// </summary>
    internal enum XcEncryptionType
    {
        /// <summary>
        /// Specifies Blowfish encryption.
        /// </summary>
        EnctypeBlowfish = 1,
        /// <summary>
        /// Specifies AES-256FF3 encryption.
        /// </summary>
        EnctypeAes256 = 2,
        /// <summary>
        /// Specifies the default encryption for sensitive data.
        /// </summary>
        EnctypeDefault = EnctypeAes256
    }
}
