namespace Common.Utilities.Settings
{
    /// <summary>
    /// Alpha is 0 and is also the default value.
    /// </summary>
    internal enum BuildFlags
    {
        Alpha = 0,
        GeneralRelease = 1,
        /// <summary>
        /// A configuration name that parses as no flag; BuildFlagTracker takes only 0 and 1, so it counts as Alpha.
        /// </summary>
        None = 0
    }
}
