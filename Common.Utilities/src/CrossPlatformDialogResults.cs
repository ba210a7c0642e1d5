/// <summary>
/// Platform-neutral dialog results that keep callers free of Windows Forms types.
/// </summary>
internal enum CrossPlatformDialogResults
{
    Abort,
    Cancel,
    Ignore,
    No,
    None,
    Ok,
    Retry,
    Yes,
    /// <summary>The operator chose credit (the debit-or-credit dialog).</summary>
    Credit
}
