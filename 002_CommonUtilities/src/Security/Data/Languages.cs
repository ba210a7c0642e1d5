namespace Common.Utilities.Security.Data
{
    /// <summary>
    /// Unknown is -1, which makes English 0 and the default.
    /// </summary>
    public enum Languages
    {
        Unknown = -1,
        English,
        French,
        Spanish,
        Portugues,

        // The names the pin pad devices (VelraLio.Hardware.PinPad) use for the same languages.
        /// <summary>No language chosen or known.</summary>
        Undefined = Unknown,
        Invalid = Unknown,
        EN = English,
        En = English,
        FR = French,
        Fr = French,
        ES = Spanish
    }
}
