namespace Common.Data.Utilities
{
    /// <summary>
    /// Names of app settings used for managing a registry database.
    /// </summary>
    public enum XLRegistrySettingName
    {
        /// <summary>
        /// Implicitly 0, so an unset value of this enum means DebugMode.
        /// </summary>
        DebugMode
    }
}
