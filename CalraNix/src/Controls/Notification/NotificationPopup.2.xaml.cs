using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.Utilities.Controls.Notification;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Container = Common.Utilities.Ioc.Container;

namespace CalraNix.Controls.Notification
{
    /// <summary>
    /// Notification Popup
    /// </summary>
    public partial class NotificationPopup
    {
        // Private variables
        private int _secondsToDisplay = 8;
        /// <summary>
        /// Other popups are found in Application.Current.Windows by comparing type names with this
        /// value. Any window class named NotificationPopup matches, whatever its namespace.
        /// </summary>
        private readonly string _name = typeof(NotificationPopup).Name;
        /// <summary>
        /// Each instance has its own lock object, so the lock only excludes concurrent
        /// AdjustWindows calls on the same popup.
        /// </summary>
        private volatile object _lockObject = new object();
        /// <summary>
        /// Resolved when the popup is constructed. The "LoggerForOeu" name must already be bound in
        /// the container.
        /// </summary>
        private ILogger _logger = Container.Get<ILogger>("LoggerForOeu");

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="notificationType">Type of the notification.</param>
        public NotificationPopup(string title, string text, NotificationType notificationType)
            : this(title, notificationType)
        {
            // Every public constructor chains down to NotificationPopup(string), which runs
            // InitializeComponent, so the named elements exist before this body runs.
            _textBoxShortDescription.Text = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="notificationType">Type of the notification.</param>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public NotificationPopup(string title, string text, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, text, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="textInlines">The text inlines.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="imageSource">imageSource.</param>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public NotificationPopup(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            _imageLeft.Source = imageSource;

            _textBoxShortDescription.Inlines.AddRange(textInlines);

            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="textInlines">The text inlines.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="imageSource">bitmap Source.</param>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public NotificationPopup(string title, List<Inline> textInlines, string hyperlinkText, System.Drawing.Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title, textInlines, hyperlinkText, imageSource.ToBitmapImage(), hyperlinkObjectForRaisedEvent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="textInlines">The text inlines.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="notificationType">Type of the notification.</param>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public NotificationPopup(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;

            _textBoxShortDescription.Inlines.AddRange(textInlines);

            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="imageSource">The image source.</param>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public NotificationPopup(string title, string text, string hyperlinkText, System.Drawing.Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            _textBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);
            // A null bitmap throws here, because ToBitmapImage calls Save on it.
            _imageLeft.Source = imageSource.ToBitmapImage();

            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="imageSource">The image source.</param>
        public NotificationPopup(string title, string text, ImageSource imageSource)
            : this(title)
        {
            _textBoxShortDescription.Text = text;
            _imageLeft.Source = imageSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="imageSource">The image source.</param>
        public NotificationPopup(string title, string text, System.Drawing.Bitmap imageSource)
            : this(title, text, imageSource.ToBitmapImage())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="imageSource">The image source.</param>
        /// <param name="hyperlinkObjectForRaisedEvent">The hyperlink object for raised event.</param>
        public NotificationPopup(string title, string text, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            _textBoxShortDescription.Text = text;

            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent; SetHyperLinkButton(hyperlinkText);

            _imageLeft.Source = imageSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="notificationType">Type of the notification.</param>
        private NotificationPopup(string title, NotificationType notificationType) : this(title)
        {
            // Each type maps to one built-in icon. Any other value throws
            // ArgumentOutOfRangeException before the popup can be shown.
            switch (notificationType)
            {
                case NotificationType.Error:
                    _imageLeft.Source = Properties.Resources.error.ToBitmapImage();
                    break;
                case NotificationType.Information:
                    _imageLeft.Source = Properties.Resources.information.ToBitmapImage();
                    break;
                case NotificationType.Warning:
                    _imageLeft.Source = Properties.Resources.warning.ToBitmapImage();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("notificationType");
            }
        }

        private NotificationPopup(string title)
        {
            InitializeComponent();

            // Application.Current.MainWindow must be set before any popup is built. Every popup
            // subscribes, so closing the main window runs MainWindowClosing once per popup
            // created.
            Application.Current.MainWindow.Closing += MainWindowClosing;
            _textBoxTitle.Text = title;
        }

        /// <summary>
        /// Occurs when [closed by user].
        /// </summary>
        public event EventHandler<EventArgs> ClosedByUser;

        /// <summary>
        /// Occurs when [hyperlink clicked].
        /// </summary>
        public event EventHandler<HyperLinkEventArgs> HyperlinkClicked;

        /// <summary>
        /// Gets or sets the color of the font.
        /// </summary>
        /// <value>
        /// The color of the font.
        /// </value>
        public Brush FontColor
        {
            get
            {
                // Only the title's brush is returned; the setter applies the brush to both title
                // and description.
                return _textBoxTitle.Foreground;
            }
            set
            {
                _textBoxTitle.Foreground = value;
                _textBoxShortDescription.Foreground = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the hyper link.
        /// </summary>
        /// <value>
        /// The color of the hyper link.
        /// </value>
        public Brush HyperLinkColor
        {
            get
            {
                return _buttonView.Foreground;
            }

            set
            {
                _buttonView.Foreground = value;
            }
        }

        /// <summary>
        /// Gets or sets the border brush.
        /// </summary>
        /// <value>
        /// The border brush.
        /// </value>
        public Brush BorderBrush
        {
            get
            {
                // Applies to the inner border, not the window. This member hides
                // Window.BorderBrush, so code holding the popup as a Window reaches the inherited
                // property instead.
                return _borderBackground.BorderBrush;
            }
            set
            {
                _borderBackground.BorderBrush = value;
            }
        }

        /// <summary>
        /// Gets or sets the background.
        /// </summary>
        /// <value>
        /// The background.
        /// </value>
        public Brush Background
        {
            get
            {
                // Hides Window.Background in the same way; the brush goes on the inner border.
                return _borderBackground.Background;
            }
            set
            {
                _borderBackground.Background = value;
            }
        }
       
        /// <summary>
        /// Gets or sets the hyperlink object for raised event.
        /// </summary>
        /// <value>
        /// The hyperlink object for raised event.
        /// </value>
        public object HyperlinkObjectForRaisedEvent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [user close only].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [user close only]; otherwise, <c>false</c>.
        /// </value>
        public bool UserCloseOnly { get; set; }

        /// <summary>
        /// Gets or sets the seconds to display.
        /// </summary>
        /// <value>
        /// The seconds to display.
        /// </value>
        public int SecondsToDisplay
        {
            // Read only in Show, so a change after Show has no effect. With the default of 8, the
            // fade starts 8 seconds after Loaded and ends 2 seconds later, and then the popup
            // closes.
            get { return _secondsToDisplay; }
            set { _secondsToDisplay = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is displayed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is displayed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [close on hyperlink click].
        /// </summary>
        /// <value>
        /// <c>true</c> if [close on hyperlink click]; otherwise, <c>false</c>.
        /// </value>
        public bool CloseOnHyperlinkClick { get; set; }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        public new void Show()
        {
            // With UserCloseOnly set no fade is added. The popup then stays until the close image,
            // a hyperlink click with CloseOnHyperlinkClick, or the main window closes it.
            if (!UserCloseOnly)
            {
                // Animate the window opacity
                var doubleAnim = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(2),
                    BeginTime = TimeSpan.FromSeconds(_secondsToDisplay)
                };

                doubleAnim.Completed += DoubleAnimationCompleted;
                // The grid fades rather than the window; the window itself is closed by
                // DoubleAnimationCompleted.
                Storyboard.SetTarget(doubleAnim, _gridMain);
                Storyboard.SetTargetProperty(doubleAnim, new PropertyPath(OpacityProperty));

                // The storyboard begins on the Loaded trigger, so the animation has to be added
                // before base.Show raises Loaded.
                _storyboardLoad.Storyboard.Children.Add(doubleAnim);
            }

            // The focused element is captured before showing and restored afterwards. This keeps a
            // new popup from taking keyboard focus from what the user was working in.
            var keyboardFocus = Keyboard.FocusedElement;

            Topmost = true;
            IsDisplayed = true;
            base.Show();

            // Owner and the Closed handler are set after base.Show. The handler restacks the
            // remaining popups when this one closes.
            Owner = Application.Current.MainWindow;
            Closed += NotificationWindowClosed;

            // Placement uses ActualWidth and ActualHeight, which are only known once the window
            // has been shown and laid out.
            AdjustWindows();

            if (keyboardFocus != null)
            {
                // Need to set element to focusable because it is disabled for popups
                keyboardFocus.Focusable = true;
                Keyboard.Focus(keyboardFocus);
            }
        }
          
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <exception cref="System.NotImplementedException">ShowDialog() is not supported.  Use Show() instead.</exception>
        public new void ShowDialog()
        {
            // Hides Window.ShowDialog only for calls made through a NotificationPopup reference.
            // Through a Window reference the inherited method runs.
            throw new NotImplementedException("ShowDialog() is not supported.  Use Show() instead.");
        }

        /// <summary>
        /// Called when [closed by user].
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnClosedByUser(EventArgs e)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from leaving a null
            // between the check and the call. Nothing is logged when no handler is attached.
            var handler = ClosedByUser;
            if (handler != null)
            {
                _logger.Log("User has closed the notification ");
                handler(this, e);
            }
        }

        /// <summary>
        /// Called when [hyperlink clicked].
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnHyperlinkClicked(HyperLinkEventArgs e)
        {
            var handler = HyperlinkClicked;
            if (handler != null)
            {
                _logger.Log("User Clicked on Download/Run hyperlink");
                handler(this, e);
            }

            // The close happens after handlers have run, and whether or not any are attached.
            if (CloseOnHyperlinkClick)
            {
                _logger.Log("Closing the notification as User clicked on Download/Run hyperlink ");
                Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the _buttonView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {
            // Uses the property's value at click time, so a value set after construction is what
            // handlers receive.
            OnHyperlinkClicked(new HyperLinkEventArgs
            {
                HyperlinkObjectForRaisedEvent = HyperlinkObjectForRaisedEvent
            });
        }

        /// <summary>
        /// Handles the Completed event of the doubleAnim control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            // A popup under the mouse pointer when the fade ends is left open.
            if (!IsMouseOver)
            {
                Close();
            }
        }
      
        /// <summary>
        /// Handles the MouseUp event of the Image control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only this close path raises ClosedByUser. Fading out, hyperlink closing and
            // main-window closing do not raise it.
            OnClosedByUser(new EventArgs());
            Close();
        }

        /// <summary>
        /// MainWindows the closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            // Closes every open popup, not only this one.
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType().Name.Equals(_name))
                {
                    IsDisplayed = false;
                    w.Close();
                }
            }
        }

        /// <summary>
        /// Notifications the window closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            // Popups above this one in the same column drop by its height to fill the gap it
            // leaves.
            IsDisplayed = false;

            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType().Name.Equals(_name) && w != this)
                {
                    var otherWindow = w;
                    // Columns are matched by exact equality of Left, so a popup that is even
                    // slightly offset is not moved.
                    if (otherWindow.Top < Top && otherWindow.Left == Left)
                    {
                        //Move the otherWindow down by the height of this NotificationWindow
                        otherWindow.Top = otherWindow.Top + ActualHeight;
                        //Move the otherWindow to the right if there is no more room.
                        if (!WindowsExistToTheRight(Left))
                            otherWindow.Left = otherWindow.Left + ActualWidth;
                    }
                }
            }
            AdjustWindows();
        }

        /// <summary>
        /// Determines whether [is windows exists to the right] [the specified left].
        /// </summary>
        /// <param name="left">The left.</param>
        /// <returns>
        /// Returns true if any other notification windows are present at the right; otherwise false.
        /// </returns>
        private bool WindowsExistToTheRight(double left)
        {
            // Returns true when the column given by left is the rightmost one and at least one
            // other popup is open. The other popups' positions are not examined. Example: a
            // working area width of 1920 and an ActualWidth of 350 give a rightmost Left of 1570.
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType().Name.Equals(_name) && w != this)
                {
                    if (left == SystemParameters.WorkArea.Width - ActualWidth)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adjusts the windows.
        /// </summary>
        private void AdjustWindows()
        {
            // Places this popup in the bottom-right corner, then raises it by the height of each
            // other popup sharing its column. Example: with a work area height of 1040 and popups
            // 100 high, a lone popup sits at Top 940, and with two others in its column at 740.
            // Once top falls below 0, the popup moves one width left and starts again at the
            // bottom.
            lock (_lockObject)
            {
                var workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

                //Start from the right and work our way left
                Left = SystemParameters.WorkArea.Width - ActualWidth;

                //Start at the bottom and work our way up
                var top = SystemParameters.WorkArea.Height - ActualHeight;

                foreach (Window w in Application.Current.Windows)
                {
                    //If it is a notification window except ourselves
                    if ((w.GetType().Name.Equals(_name)) && (w != this))
                    {
                        // Other popups are made topmost again each time a popup is placed.
                        w.Topmost = true;

                        if (Left == w.Left)
                        {
                            //Stack them on top of each other
                            top = top - w.ActualHeight;
                        }
                        //If the height is off the screen, then display to the left and start at the bottom again
                        if (top < 0)
                        {
                            Left = Left - ActualWidth;
                            top = SystemParameters.WorkArea.Height - ActualHeight;
                        }
                    }
                }
                Top = top;
            }
        }

        /// <summary>
        /// Sets the hyper link button.
        /// </summary>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        private void SetHyperLinkButton(string hyperlinkText)
        {
            // Null or whitespace text leaves the button collapsed as declared in XAML, so
            // HyperlinkClicked cannot be raised.
            if (!String.IsNullOrWhiteSpace(hyperlinkText))
            {
                _buttonView.Content = hyperlinkText;
                _buttonView.Visibility = Visibility.Visible;
            }
        }
    }
}
