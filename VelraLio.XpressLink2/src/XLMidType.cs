/// <summary>
/// Holds the Credit and Debit MID type values as upper-case string constants.
/// </summary>
internal static class XLMidType
{
    public const string Credit = "CREDIT";
    public const string Debit = "DEBIT";
}
