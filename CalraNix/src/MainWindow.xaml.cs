/*
 * Hidden main window that owns the tray icon and its About and Exit menu, a background thread that
 * keeps the CalraNix service running, and a MessageHandler that listens for messages.
 * OnInitialized builds the icon and menu. The Loaded handler then hides the window, shows the icon
 * and starts both the thread and the listener. Exit stops the thread and the listener before
 * shutting the application down, and About shows the file versions of the installed executables
 * and library.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Utilities;
using CalraNix.Classes;
using CalraNix.Common.Interfaces.Utilities;

namespace CalraNix
{
    /// <summary>
    /// Hidden main window hosting the tray icon.
    /// </summary>
    internal partial class MainWindow
    {
        /// <summary>
        /// Created in OnInitialized, which must run before the Loaded handler makes the icon
        /// visible.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notificationIcon;
        /// <summary>
        /// Cleared by Exit. The loop only rechecks it after each 30-second sleep, so Exit also
        /// aborts the thread.
        /// </summary>
        private bool _runThread;
        private Thread _threadServiceCheck;
        private readonly IUtilities _utilities;
        private readonly IServiceUtilities _serviceUtilities;
        private readonly MessageHandler _messageHandler = new MessageHandler();

        /// <summary>
        /// The parameterless constructor supplies concrete implementations; the other constructor
        /// accepts substitutes for both dependencies.
        /// </summary>
        public MainWindow()
            : this(new CalraNix.Common.Utilities.Utilities(), new ServiceUtilities())
        {
        }

        public MainWindow(IUtilities utilities, IServiceUtilities serviceUtilities)
        {
            InitializeComponent();
            _utilities = utilities;
            _serviceUtilities = serviceUtilities;
        }

        protected override void OnInitialized(EventArgs e)
        {
            var contextMenu = new System.Windows.Forms.ContextMenuStrip();

            var aboutImage = System.Drawing.Image.FromStream(Application.GetResourceStream(new Uri("/Images/About.png", UriKind.Relative)).Stream);
            var aboutItem = new System.Windows.Forms.ToolStripMenuItem("About", aboutImage, OnAboutClick);
            // AccessibleName gives UI automation a fixed identifier for the menu item, independent
            // of its visible text.
            aboutItem.AccessibleName = "_oueTrayApplicationAboutButton";

            var exitImage = System.Drawing.Image.FromStream(Application.GetResourceStream(new Uri("/Images/Exit.png", UriKind.Relative)).Stream);
            var exitItem = new System.Windows.Forms.ToolStripMenuItem("Exit", exitImage, OnExitClick);
            exitItem.AccessibleName = "_oueTrayApplicationExitButton";

            contextMenu.Items.Add(aboutItem);
            contextMenu.Items.Add(exitItem);

            _notificationIcon = new System.Windows.Forms.NotifyIcon { ContextMenuStrip = contextMenu };
            var icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("/Images/NotificationIcon.ico", UriKind.Relative)).Stream);
            _notificationIcon.Icon = icon;
            _notificationIcon.Text = "TelriLin Updater";

            base.OnInitialized(e);
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Collapsed, minimized and without chrome, the window stays out of sight, and the tray
            // icon becomes the only visible UI.
            Visibility = Visibility.Collapsed;
            WindowState = WindowState.Minimized;
            WindowStyle = WindowStyle.None;
            _notificationIcon.Visible = true;

            _runThread = true;
            // A new Thread is a foreground thread by default, so it would keep the process alive
            // until it is aborted in OnExitClick.
            _threadServiceCheck = new Thread(CheckForService);
            _threadServiceCheck.Start();

            _messageHandler.StartListening();
        }

        private void CheckForService()
        {
            // Any exception from the check or the start is swallowed, so one failure does not end
            // the loop; the next attempt comes 30 seconds later.
            while (_runThread)
            {
                try
                {
                    if (!_serviceUtilities.IsServiceRunning("CalraNix"))
                        _serviceUtilities.AttemptToStartService("CalraNix");
                }
                catch
                {
                }
                Thread.Sleep(30000);
            }
        }

        private void OnAboutClick(object sender, EventArgs eventArgs)
        {
            var versions = new StringBuilder();
            versions.AppendLine("TelriLin Updater Versions:");
            versions.AppendLine();

            // The utility returns a file path, and GetDirectoryName strips the file name from it.
            // A null or blank result becomes "", so Path.Combine yields bare file names.
            var directory = _utilities.GetTrayApplicationPath();
            if (!string.IsNullOrWhiteSpace(directory))
                directory = Path.GetDirectoryName(directory);
            if (string.IsNullOrWhiteSpace(directory))
                directory = "";

            var fileUtilities = Container.Get<IFileUtilities>(null);
            // The tabs line up the version column in the message box.
            versions.AppendLine("CalraNix:\t\t\t" + fileUtilities.GetFileVersionInfo(Path.Combine(directory, "CalraNix.exe")));
            versions.AppendLine("CalraNixService:\t\t" + fileUtilities.GetFileVersionInfo(Path.Combine(directory, "CalraNixService.exe")));
            versions.AppendLine("CalraNix.Common.dll:\t" + fileUtilities.GetFileVersionInfo(Path.Combine(directory, "CalraNix.Common.dll")));

            System.Windows.Forms.MessageBox.Show(versions.ToString(), "TelriLin Updater File Versions", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        private void OnExitClick(object sender, EventArgs eventArgs)
        {
            _runThread = false;
            // Abort ends the thread even while it sleeps, instead of waiting for the loop's next
            // check of _runThread.
            _threadServiceCheck.Abort();
            _messageHandler.StopListenting();
            Application.Current.Shutdown();
        }
    }
}
