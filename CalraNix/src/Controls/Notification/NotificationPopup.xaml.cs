/*
 * Declares the three severity levels a notification can carry.
 */
namespace CalraNix.Controls.Notification
{
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }
}
