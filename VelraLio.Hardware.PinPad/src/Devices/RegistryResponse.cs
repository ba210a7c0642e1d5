namespace VelraLio.Hardware.PinPad.Devices
{
    #region Enumerations: Results
    /// <summary>
    /// These enumeration values are returned by several Registry-Related methods to
    /// provide feedback on whether the method call succeeded (Success) or failed
    /// (other values).
    /// </summary>
    public enum RegistryResponse
    {
        /// <summary>
        /// Success must stay first: callers compare only against Success and treat every other
        /// value as failure.
        /// </summary>
        Success,
        Failure,
        InvalidKey,
        InvalidValue,
        DuplicateValue
    }
    #endregion Enumerations: Results
}
