/// <summary>
/// Platform-neutral icons for GenerateMessageBox. The names match MessageBoxIcon, which is how
/// GenerateMessageBox maps them; Asterik and Info match no MessageBoxIcon name, so a box given
/// one of them shows no icon.
/// </summary>
internal enum CrossPlatformMessageBoxIcon
{
    Asterik,
    Asterisk,
    Error,
    Info,
    Information,
    Question,
    Warning
}
