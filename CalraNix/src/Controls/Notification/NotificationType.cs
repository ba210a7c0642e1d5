/*
 * Severity levels for notification popups, numbered upward from zero.
 */
namespace CalraNix.Controls.Notification
{
    public enum NotificationType
    {
        Information = 0,
        Warning,
        Error
    }
}
