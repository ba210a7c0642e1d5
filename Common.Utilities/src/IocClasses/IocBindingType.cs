namespace Common.Utilities.IocClasses
{
    /// <summary>
    /// Lifetime of a bound instance; the numeric values may be stored, so keep them stable.
    /// </summary>
    internal enum IocBindingType
    {
        Transient = 0,
        Singleton = 1,
        Thread = 2,
        /// <summary>
        /// The lifetime CalraNix.Common binds its own implementations with; the container resolves it
        /// like Transient.
        /// </summary>
        Prevent = 3
    }
}
