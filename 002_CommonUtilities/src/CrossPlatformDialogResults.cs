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
    Yes
}
