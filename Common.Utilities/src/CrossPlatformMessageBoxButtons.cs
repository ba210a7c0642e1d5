/// <summary>
/// Lists the six button sets a cross-platform message box can offer.
/// </summary>
internal enum CrossPlatformMessageBoxButtons
{
    AbortRetryIgnore,
    Ok,
    OkCancel,
    RetryCancel,
    YesNo,
    YesNoCancel
}
