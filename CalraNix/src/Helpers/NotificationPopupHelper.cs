/*
 * Applies a fixed colour scheme to a notification popup: white title, text and link, a dark grey
 * border and a blue background, each set as a new solid brush.
 */
using System.Windows.Media;
using CalraNix.Controls.Notification;

namespace CalraNix.Helpers
{
    public static class NotificationPopupHelper
    {
        /// <summary>
        /// Styles the notify.
        /// </summary>
        /// <param name="popUp">The pop up.</param>
        internal static void StyleNotificationPop(ref NotificationPopup popUp)
        {
            // The eight-digit form is ARGB with full alpha; the six-digit forms below are RGB and
            // come out opaque.
            var fontColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            var borderColor = (Color) ColorConverter.ConvertFromString("#363636");
            var backgroundColor = (Color)ColorConverter.ConvertFromString("#00467f");
           
            popUp.FontColor = new SolidColorBrush(fontColor);
            popUp.HyperLinkColor = new SolidColorBrush(fontColor);

            popUp.BorderBrush = new SolidColorBrush(borderColor);
            popUp.Background = new SolidColorBrush(backgroundColor);
        }
    }
}
