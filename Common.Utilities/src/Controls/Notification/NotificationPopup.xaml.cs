/*
 * Builds WPF notification windows that stack upward from the bottom-right of the primary work
 * area. Every constructor chains to a private one that loads the XAML, sets the title and hooks
 * the main window's Closing event. The typed constructors choose a resource icon, and the others
 * take a caller image, converting a GDI+ Bitmap through ImagingExtension when needed. Show adds a
 * delayed fade-out, displays the window and places it with AdjustWindows, which scans the other
 * popups in Application.Current.Windows by type name. When a popup closes, the remaining popups
 * are shifted and the layout runs again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.Utilities.Properties;
using CalraNix.Controls.Notification;
using System.Drawing;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using MessageBox = System.Windows.MessageBox;
using Screen = System.Windows.Forms.Screen;
using SystemParameters = System.Windows.SystemParameters;

namespace Common.Utilities.Controls.Notification
{
    public static class NotificationPopupHelper
    {
        /// <summary>
        /// Applies a fixed palette parsed from hex strings. Title, description and hyperlink text
        /// share one colour, and the border and background each get their own, set through the
        /// popup's redirecting brush properties.
        /// </summary>
        internal static void StyleNotificationPop(ref NotificationPopup popUp)
        {
            var fontColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            var buttonColor = (Color)ColorConverter.ConvertFromString("#363636");
            var notificationBackColor = (Color)ColorConverter.ConvertFromString("#00467f");

            popUp.FontColor = new SolidColorBrush(fontColor);
            popUp.HyperLinkColor = new SolidColorBrush(fontColor);

            popUp.BorderBrush = new SolidColorBrush(buttonColor);
            popUp.Background = new SolidColorBrush(notificationBackColor);
        }
    }

    public partial class NotificationPopup
    {
        /// <summary>
        /// Type name used to pick other popups out of Application.Current.Windows. A window of a
        /// derived type reports a different name and is not matched.
        /// </summary>
        private readonly string _name = typeof(NotificationPopup).Name;
        private volatile object _lockObject = new object();
        /// <summary>
        /// Seconds before the fade begins. Show reads this value only when it builds the animation,
        /// so a change made after Show has no effect on that popup.
        /// </summary>
        private int _secondsToDisplay = 8;
        #region Constructors

        public NotificationPopup(string title, string text, NotificationType notificationType) : this(title, notificationType)
        {
            _textBoxShortDescription.Text = text;
        }

        /// <summary>
        /// The hyperlink object is kept and handed back in HyperLinkEventArgs when the button is
        /// clicked.
        /// </summary>
        public NotificationPopup(string title, string text, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null) : this(title, text, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        public NotificationPopup(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null) : this(title)
        {
            _imageLeft.Source = imageSource;
            _textBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public NotificationPopup(string title, List<Inline> textInlines, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null) : this(title, textInlines, hyperlinkText, imageSource.ToBitmapImage(), hyperlinkObjectForRaisedEvent) { }

        public NotificationPopup(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null) : this(title, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            _textBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
        }

        public NotificationPopup(string title, string text, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null) : this(title)
        {
            _textBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);
            _imageLeft.Source = imageSource.ToBitmapImage();
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public NotificationPopup(string title, string text, ImageSource imageSource) : this(title)
        {
            _textBoxShortDescription.Text = text;
            _imageLeft.Source = imageSource;
        }

        public NotificationPopup(string title, string text, Bitmap imageSource) : this(title, text, imageSource.ToBitmapImage()) { }

        public NotificationPopup(string title, string text, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null) : this(title)
        {
            _textBoxShortDescription.Text = text;
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
            _imageLeft.Source = imageSource;
        }

        /// <summary>
        /// Chooses the left icon from embedded resources. Any value other than Error, Information
        /// or Warning throws ArgumentOutOfRangeException. Among the constructors, only this path
        /// assigns _imageClose.Source.
        /// </summary>
        private NotificationPopup(string title, NotificationType notificationType) : this(title)
        {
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

            _imageClose.Source = Properties.Resources.delete24.ToBitmapImage(); 
        }

        /// <summary>
        /// InitializeComponent must run first because it creates the named elements that this
        /// constructor and every other constructor use. The Closing hook is attached by each popup
        /// and is skipped when there is no Application.
        /// </summary>
        private NotificationPopup(string title)
        {
            InitializeComponent();
            if (Application.Current != null)
            {
                Application.Current.MainWindow.Closing += MainWindowClosing;
            }
            _textBoxTitle.Text = title;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter reports only the title's brush. The setter applies the same brush to both the
        /// title and the description.
        /// </summary>
        public Brush FontColor
        {
            get
            {
                return _textBoxTitle.Foreground;
            }
            set
            {
                _textBoxTitle.Foreground = value;
                _textBoxShortDescription.Foreground = value;
            }
        }

        public Brush HyperLinkColor
        {
            get { return _buttonView.Foreground; }
            set
            {
                _buttonView.Foreground = value;
            }
        }

        /// <summary>
        /// Redirects to the inner border element instead of the window's own border brush.
        /// Background does the same.
        /// </summary>
        public Brush BorderBrush
        {
            get { return _borderBackground.BorderBrush; }
            set { _borderBackground.BorderBrush = value; }
        }

        public Brush Background
        {
            get { return _borderBackground.Background; }
            set { _borderBackground.Background = value; }
        }

        public object HyperlinkObjectForRaisedEvent { get; set; }

        /// <summary>
        /// When true, Show adds no fade-out. The popup then stays open until something closes it,
        /// such as the close icon, a hyperlink click with CloseOnHyperlinkClick set, or the main
        /// window closing.
        /// </summary>
        public bool UserCloseOnly { get; set; }

        public Visibility CloseIconVisible
        {
            get { return _imageClose.Visibility; }
            set { _imageClose.Visibility = value; }
        }

        public int SecondsToDisplay
        {
            get { return _secondsToDisplay; }
            set
            {
                _secondsToDisplay = value;
            }
        }

        public bool IsDisplayed { get; set; }

        public bool CloseOnHyperlinkClick { get; set; }

        #endregion
        #region Events

        public event EventHandler<EventArgs> ClosedByUser;

        public event EventHandler<HyperLinkEventArgs> HyperlinkClicked;

        #endregion

        /// <summary>
        /// Hides Window.Show, so this logic runs only when the call is made through a
        /// NotificationPopup reference.
        /// </summary>
        public void Show()
        {
            // The delay is measured from when the load storyboard starts. With the default of 8,
            // the fade begins at 8 seconds and opacity reaches zero at 10 seconds, when
            // DoubleAnimationCompleted decides whether to close.
            if (!UserCloseOnly)
            {
                //fadeout
                var doubleAnimation = new DoubleAnimation
                {
                    From = 1.0,
                    To = 0.0,
                    Duration = TimeSpan.FromSeconds(2),
                    BeginTime = TimeSpan.FromSeconds(_secondsToDisplay)
                };

                doubleAnimation.Completed += DoubleAnimationCompleted;
                Storyboard.SetTarget(doubleAnimation, _gridMain);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(OpacityProperty));
                _storyboardLoad.Storyboard.Children.Add(doubleAnimation);
            }

            // Showing the window takes keyboard focus, so the focused element is captured here and
            // given focus back at the end.
            var activeElement = Keyboard.FocusedElement;
            Topmost = true;
            IsDisplayed = true;
            base.Show();

            if (Application.Current != null)
            {
                Owner = Application.Current.MainWindow;
            }
            Closed += NotificationWindowClosed;
            // Placement runs after Show so that ActualWidth and ActualHeight hold measured sizes.
            AdjustWindows();

            if (activeElement != null)
            {
                activeElement.Focusable = true;
                Keyboard.Focus(activeElement);
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog for calls made through this type and always throws. Only Show is
        /// supported.
        /// </summary>
        public void ShowDialog()
        {
            throw new NotImplementedException("ShowDialog() is not supported.  Use Show() instead.");
        }

        protected virtual void OnClosedByUser(EventArgs e)
        {
            EventHandler<EventArgs> handler = ClosedByUser;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnHyperlinkClicked(HyperLinkEventArgs e)
        {
            EventHandler<HyperLinkEventArgs> handler = HyperlinkClicked;
            if (handler != null)
            {
                handler(this, e);
            }

            // Handlers run while the window is still open. The popup then closes only if
            // CloseOnHyperlinkClick is set.
            if (CloseOnHyperlinkClick)
            {
                Close();
            }
        }

        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {
            OnHyperlinkClicked(new HyperLinkEventArgs { HyperlinkObjectForRaisedEvent = HyperlinkObjectForRaisedEvent });
        }

        /// <summary>
        /// Runs when the fade ends. A popup under the mouse pointer is left open.
        /// </summary>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!IsMouseOver)
            {
                Close();
            }
        }

        /// <summary>
        /// Within this class only the close icon raises ClosedByUser, so a timed close or a
        /// hyperlink close does not raise it.
        /// </summary>
        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnClosedByUser(new EventArgs());
            Close();
        }

        /// <summary>
        /// Make sure to Close all Notifications when main window is closed.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            // Closes every open NotificationPopup, not only this one.
            if (Application.Current != null)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType().Name.Equals(_name))
                    {
                        IsDisplayed = false;
                        window.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Other popups above this one in the same column drop by this popup's height to close the
        /// gap. For example, with 100-pixel popups at tops 940, 840 and 740, closing the one at 840
        /// moves the one at 740 down to 840. Those popups also move right by one width unless
        /// WindowsExistToTheRight returns true for this column.
        /// </summary>
        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            IsDisplayed = false;
            if (Application.Current != null)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType().Name.Equals(_name))
                    {
                        if (window != this && (window.Top < Top) && (window.Left == Left))
                        {
                            window.Top = window.Top + ActualHeight;
                            if (!WindowsExistToTheRight(Left))
                            {
                                window.Left = window.Left + ActualWidth;
                            }
                        }
                    }
                }
            }
            AdjustWindows();
        }

        /// <summary>
        /// Returns true when at least one other popup is open and the given left equals the
        /// rightmost column position, which is the work area width minus this window's width. For
        /// example, with a 1920-wide work area and a 300-wide popup, a left of 1620 qualifies.
        /// </summary>
        private bool WindowsExistToTheRight(double left)
        {
            if (Application.Current != null)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType().Name.Equals(_name))
                    {
                        if (window != this)
                        {
                            if (left == SystemParameters.WorkArea.Width - ActualWidth)
                            {
                                return true;
                            }
                        }
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Starts at the bottom-right and raises the candidate top by the height of each other
        /// popup already in the current column. For example, with a 1920x1040 work area and 300x100
        /// popups, two existing popups at Left 1620 give Left 1620 and Top 740. If the top would go
        /// below zero, the column moves left by one width and the top resets to the bottom.
        /// </summary>
        private void AdjustWindows()
        {
            lock (_lockObject)
            {
                var resolution = Screen.PrimaryScreen.WorkingArea;
                Left = SystemParameters.WorkArea.Width - ActualWidth;
                double previousTop = SystemParameters.WorkArea.Height - ActualHeight;

                if (Application.Current != null)
                {
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (!window.GetType().Name.Equals(_name) || window == this) continue;
                        window.Topmost = true;

                        if (Left == window.Left)
                            previousTop -= window.ActualHeight;
                        if (previousTop < 0)
                        {
                            Left -= ActualWidth;
                            previousTop = SystemParameters.WorkArea.Height - ActualHeight;
                        }

                    }
                }
                Top = previousTop;
            }
        }

        private void SetHyperLinkButton(string hyperlinkText)
        {
            // Null or whitespace text leaves the button unchanged. Otherwise the text becomes the
            // button's content and the button is made visible.
            if (string.IsNullOrWhiteSpace(hyperlinkText)) return;
            _buttonView.Content = hyperlinkText;
            _buttonView.Visibility = Visibility.Visible;
        }
    }

    internal static class ImagingExtension
    {
        /// <summary>
        /// Encodes the GDI+ bitmap as PNG in memory and decodes it as a BitmapImage. Rewinding the
        /// stream lets the decoder read from the start. OnLoad caching decodes the whole image
        /// during EndInit, so the stream can be disposed when the using block ends.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage ToBitmapImage(this Bitmap bitmap)
        {
            using (var memory = new System.IO.MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        /// <summary>
        /// Encodes the image as BMP and reads it back as a GDI+ Bitmap. A Bitmap built from a
        /// stream keeps reading that stream, so the copy made by new Bitmap(bitmap) is the one
        /// returned, because it stays valid after the stream is disposed.
        /// </summary>
        public static Bitmap ToBitmap(this System.Windows.Media.Imaging.BitmapImage bitmapImage)
        {
            using (var outStream = new System.IO.MemoryStream())
            {
                var enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                var bitmap = new Bitmap(outStream);

                return new Bitmap(bitmap);
            }
        }

    }

}
