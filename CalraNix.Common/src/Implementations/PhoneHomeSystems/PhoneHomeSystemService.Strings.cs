namespace CalraNix.Common.Implementations.PhoneHomeSystems
{
    /// <summary>
    /// The string table of the obfuscated code. Its strings are hidden; b hands back its argument
    /// unchanged, so every hidden string stands as the empty text the call passes.
    /// </summary>
    public partial class PhoneHomeSystemService
    {
        /// <summary>
        /// The hidden name the updater reports itself under; like every hidden string it stands as
        /// the empty text.
        /// </summary>
        internal static readonly string Definition = string.Empty;

        internal static string b(string value, int index)
        {
            return value;
        }
    }
}
