using System;

namespace CalraNix.Controls.Notification
{
    /// <summary>
    /// Hyperlink event args.
    /// </summary>
    public class HyperLinkEventArgs : EventArgs
    {
        /// <summary>
        /// Params of the object
        /// </summary>
        public object HyperlinkObjectForRaisedEvent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HyperLinkEventArgs"/> class.
        /// </summary>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public HyperLinkEventArgs(object hyperlinkObjectForRaisedEvent)
            : this()
        {
            // The object is passed unchanged from the popup to HyperlinkClicked handlers. The
            // parameterless constructor allows object-initializer syntax, as
            // NotificationPopup.ButtonViewClick uses.
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HyperLinkEventArgs"/> class.
        /// </summary>
        public HyperLinkEventArgs()
        {
        }
    }
}
