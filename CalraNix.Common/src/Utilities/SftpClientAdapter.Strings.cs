namespace CalraNix.Common.Utilities
{
    /// <summary>
    /// The string table of the obfuscated code (ModelSqlCommand's SQL text). Its strings are hidden;
    /// b hands back its argument unchanged, so every hidden string stands as the empty text the call
    /// passes.
    /// </summary>
    public partial class SftpClientAdapter
    {
        internal static string b(string value, int index)
        {
            return value;
        }
    }
}
