/*
 * Severity of a notification: information, warning or error.
 */
namespace Common.Utilities.Controls.Notification
{
  using System.Windows;
  using System.Windows.Controls;

  public enum NotificationType
  {
    Information,
    Warning,
    Error
  }
}
