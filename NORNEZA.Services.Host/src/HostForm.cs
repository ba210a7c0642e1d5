/*
 * Runs as a hidden tray window that starts the hosted service, watches DNS and reacts to Windows
 * session changes. On Load it asks the controller for a dynamic port and checks DNS. If DNS
 * passes, it starts the service with values read from settings, refreshes the tray icon and
 * status, and starts a 30-second timer that repeats the DNS check. A failed DNS check stops the
 * timer and the service, switches to the bad icon and shows a popup that blocks until the user
 * closes it. Creating and destroying the window handle registers and unregisters session
 * notifications, and WndProc passes each session-change message to the controller together with
 * the timer. The menu handlers open the about, port, device setup and help actions and switch the
 * scope of shared user settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Controls.Notification;
using Common.Utilities.Ioc;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using NORNEZA.Services.Host.Helpers;
using NORNEZA.Services.Host.Interfaces;
using NORNEZA.Services.Host.Properties;
using NORNEZA.Services.Interfaces;

namespace NORNEZA.Services.Host
{
    internal partial class HostForm : Form
    {
        /// <summary>
        /// Passed to WTSRegisterSessionNotification so that only the session owning this window
        /// reports changes.
        /// </summary>
        private const int NotifyForThisSession = 0;
        /// <summary>
        /// Window message for a session change; WndProc watches for it.
        /// </summary>
        private const int WmWtssessionChange = 0x02B1;
        private readonly IRcmSettings _rcmSettings;
        private readonly IUserInterface _userInterface;
        private readonly IRcmServiceHost _rcmServiceHost;
        private readonly IRcmController _rcmController;
        private readonly IPrebuiltTransactions _communications;
        private readonly ISettingsConfiguration _sharedSettingsConfiguration;
        private readonly IProcessHelper _processHelper;
        private readonly Common.Utilities.Utilities.IFileUtilities _fileUtilities;
        private readonly IHttpUtilities _httpUtilities;
        private readonly IRcmDnsAwareness _rcmDnsAwareness;
        /// <summary>
        /// Created with the form and handed by ref to the controller on each session change, so the
        /// controller works on the same timer. Tick is attached only in Load, after the first DNS
        /// check passes.
        /// </summary>
        private System.Windows.Forms.Timer _dnsCheckTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Static, so every instance shares it. Load sets it, and it is passed to the port dialog.
        /// </summary>
        private static Boolean _dynamicPortAssignedFlag;

        public static Boolean DynamicPortAssigned
        {
            get { return _dynamicPortAssignedFlag; }
            set { _dynamicPortAssignedFlag = value; }
        }

        #region Native Methods

        [DllImport("WtsApi32.dll")]
        private static extern Boolean WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] Int32 dwFlags);

        [DllImport("WtsApi32.dll")]
        private static extern Boolean WTSUnRegisterSessionNotification(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        public static extern Int32 WTSGetActiveConsoleSessionId();

        #endregion

        /// <summary>
        /// Public field, so callers can replace it. The default builds an error popup that only the
        /// user can close. It then pumps Windows Forms messages until the popup is gone, so Invoke
        /// returns only after the close while the UI keeps responding. WaitAny on a new,
        /// never-signalled event acts as a 10 ms pause. Exceptions inside the loop are swallowed so
        /// pumping continues.
        /// </summary>
        public Action<String, String> ShowPopupMessage = (title, message) =>
        {
            var notificationPopup = new NotificationPopup(title, message, NotificationType.Error)
            {
                UserCloseOnly = true,
                CloseIconVisible = Visibility.Visible
            };

            NotificationPopupHelper.StyleNotificationPop(ref notificationPopup);
            notificationPopup.Show();

            while (notificationPopup.IsDisplayed)
            {
                try
                {
                    System.Windows.Forms.Application.DoEvents();
                    WaitHandle.WaitAny(new WaitHandle[] { new ManualResetEvent(false) }, 10);
                }
                catch (Exception)
                {}
            }
        };

        #region Constructors

        /// <summary>
        /// File and HTTP utilities come from the IoC container rather than the parameters. The
        /// update monitor starts before any window exists. About, Device Configure and Exit are
        /// wired here because the designer wires only Port, Help and the two scope items.
        /// </summary>
        public HostForm(IRcmSettings rcmSettings, IUserInterface userInterface, IRcmServiceHost rcmServiceHost, IRcmController rcmController, IPrebuiltTransactions communications, IProcessHelper processHelper, ISettingsConfiguration sharedSettingsConfiguration, Common.Utilities.Auxiliary.IDeviceUpdateAppStarter deviceUpdateAppStarter)
        {
            _processHelper = processHelper;
            _sharedSettingsConfiguration = sharedSettingsConfiguration;
            _rcmSettings = rcmSettings;

            _userInterface = userInterface;
            _rcmServiceHost = rcmServiceHost;
            _rcmController = rcmController;
            _communications = communications;
            _fileUtilities = Common.Utilities.Ioc.Container.Get<Common.Utilities.Utilities.IFileUtilities>();
            _httpUtilities = Common.Utilities.Ioc.Container.Get<IHttpUtilities>();
            _rcmDnsAwareness = new RcmDnsAwareness();

            deviceUpdateAppStarter.StartUpdateMonitor();

            // windows
            InitializeComponent();

            // context menu
            menuItemAbout.Click += MenuItemAboutOnClick;
            menuItemDeviceSetup.Click += menuItemDeviceSetup_Click;
            menuItemExit.Click += menuItemExit_Click;

            // Apply icon
            Icon = Resources.RCM_Logo_32x32;
            notifyIcon.Icon = Resources.RCM_Logo_32x32;

            // Apply Images
            menuItemAbout.Image = Resources.about;
            // These images replace the ones the designer set.
            menuItemDeviceSetup.Image = Resources.Configure;
            menuItemPortConfigure.Image = Resources.port;
            menuItemExit.Image = Resources.exit;

            // Because the form starts minimized, HostForm_Load hides it and only the tray icon
            // shows.
            WindowState = FormWindowState.Minimized;
        }

        #endregion

        #region Event Handlers

        private void MenuItemAboutOnClick(Object sender, EventArgs eventArgs)
        {
            // Reads the version of RCM.exe in the folder of the executing assembly. Missing parts
            // become "0": a version string of "3.2" gives "Version 3.2 Release 0 Build 0". Split
            // always returns at least one element, so index 0 exists.
            var versionInfo = _fileUtilities.GetFileVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\RCM.exe");
            var versionData = versionInfo.Split(new[] { '.' });
            var version = "Version " + versionData[0] + "." + (versionData.Length > 1 ? versionData[1] : "0") + " Release " + (versionData.Length > 2 ? versionData[2] : "0") + " Build " + (versionData.Length > 3 ? versionData[3] : "0");
            version += "\nTelriLin\nCopyright 2018";

            if (Common.Utilities.Ioc.Container.Get<IBuildFlagTracker>().IsAlpha)
            {
                version = "RCM - Alpha Version Installed\n" + version;
            }
            else
            {
                version = "RCM\n" + version;
            }

            var aboutForm = new RCMAboutForm(version);
            aboutForm.ShowDialog();
        }

        private void menuItemExit_Click(Object sender, EventArgs e)
        {
            // Stops the hosted service before the form closes.
            _rcmServiceHost.StopService();
            Close();
        }

        private void menuItemDeviceSetup_Click(Object sender, EventArgs e)
        {
            _communications.RunDeviceSetup();
        }

        private void menuItemHelp_Click(Object sender, EventArgs e)
        {
            // The cursor is saved here and restored in finally, so it comes back even when the
            // download throws.
            var oldCursor = Cursor;

            try
            {
                Cursor = Cursors.WaitCursor;

                var assemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // Joins major, minor and build with no separators: product version 3.2.15 gives
                // "3215", which names RCMWindowsHelp-3215.pdf on the server.
                var helpFileSuffix = assemblyInfo.ProductMajorPart + "" + assemblyInfo.ProductMinorPart + "" + assemblyInfo.ProductBuildPart;

                var localPath = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "TelriLin RCM for Windows Help.pdf");
                var serverPath = $"https://docs.example/documents/help/RCM/RCMWindowsHelp-{helpFileSuffix}.pdf";

                // The PDF opens with its default handler only when the download reports success. A
                // false result and any exception show the same warning.
                var downloaded = new HttpCommunication().DownloadFile(serverPath, localPath, true);

                if (downloaded)
                {
                    Process.Start(localPath);
                }
                else
                {
                    Utility.GenerateMessageBox("Unable to launch help.", "Help", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);
                }
            }
            catch
            {
                Utility.GenerateMessageBox("Unable to launch help.", "Help", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        private void menuItemPortConfigure_Click(Object sender, EventArgs e)
        {
            // The dialog receives the current dynamic-port flag. After it closes, SetupVisualCues
            // re-reads the service state to refresh the icon and status.
            var portConfigureForm = new PortConfigureForm(_rcmSettings, _userInterface, _rcmController, _processHelper, DynamicPortAssigned);
            portConfigureForm.ShowDialog();

            SetupVisualCues();
        }

        private void toolStripMenuItemUserSpecificSettings_Click(Object sender, EventArgs e)
        {
            // CheckOnClick has already toggled this item. The refresh below overwrites both check
            // marks from the stored scope, so clicking an item that is already checked does not
            // leave it unchecked.
            _sharedSettingsConfiguration.SetScopeForUserSettings(SettingScope.User);
            UpdateSharedUserSettingsUiElements();
        }

        private void toolStripMenuItemSystemWideSettings_Click(Object sender, EventArgs e)
        {
            _sharedSettingsConfiguration.SetScopeForUserSettings(SettingScope.Machine);
            UpdateSharedUserSettingsUiElements();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Registers once the handle exists so session-change messages reach this window.
            WTSRegisterSessionNotification(Handle, NotifyForThisSession);
            base.OnHandleCreated(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unregisters while Handle is still valid, before the base class tears it down.
            WTSUnRegisterSessionNotification(Handle);
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WmWtssessionChange)
            {
                var wParam = m.WParam.ToInt32();
                // wParam holds the kind of session change. The timer goes by ref so the controller
                // can stop, restart or replace the DNS check.
                _rcmController.HandleSessionChange(wParam, ref _dnsCheckTimer);
            }
            // The base class still handles every message, including session changes.
            base.WndProc(ref m);
        }

        private void HostForm_Load(Object sender, EventArgs e)
        {
            // Applies only on the first show, when the constructor has minimized the form.
            if (FormWindowState.Minimized == WindowState)
            {
                notifyIcon.Visible = true;
                notifyIcon.Text = "RCM";
                Hide();
            }

            try
            {
                // Port assignment runs first. The flag is true only when allocation succeeded and
                // the configuration is Dynamic. A failed allocation only shows a message; startup
                // continues.
                var allocationResult = _rcmController.HandleDynamicPortAssignment();
                DynamicPortAssigned = allocationResult && _rcmSettings.GetCurrentPortConfiguration() == RcmPortConfiguration.Dynamic;
                if (allocationResult == false)
                {
                    Utility.GenerateMessageBox("No ports available.  Please increase the allowed port range.", "Error", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                }

                // The service starts only when DNS passes. On failure, IsValidDnsHostMappingFound
                // has already stopped the service and shown the popup, and the form stays with the
                // bad icon.
                if (IsValidDnsHostMappingFound())
                {
                    _rcmServiceHost.StartService(_rcmSettings.GetUrl(), _rcmSettings.GetCurrentUserPort(), _rcmSettings.GetPortRangeBegin(), _rcmSettings.GetPortRangeEnd(), _rcmSettings.GetIpAddress(), _rcmSettings.GetCertificateSerialNumber(), _rcmSettings.GetCertificatePath());
                    SetupVisualCues();

                    // Tick is attached only here, so the timer never repeats checks after a failed
                    // first check.
                    _dnsCheckTimer.Tick += _timer_Tick;
                    _dnsCheckTimer.Interval = 30000; // every 30 seconds
                    _dnsCheckTimer.Start();
                }
            }
            catch (Exception ex)
            {
                // Any exception from port allocation, the DNS check or the service start ends the
                // application after this message.
                global::System.Windows.Forms.MessageBox.Show(ex.Message + "\nExiting Remote Client Manager.", "Error");
                Close();
            }
        }

        private void _timer_Tick(Object sender, EventArgs e)
        {
            // The result is ignored because failure is handled inside the check.
            IsValidDnsHostMappingFound();
        }

        private Boolean IsValidDnsHostMappingFound()
        {
            if (_rcmDnsAwareness.HandleDNSCheck() == false)
            {
                // The timer stops before the popup because the popup pumps messages while it
                // waits. A running timer could fire again and stack further failure popups.
                _dnsCheckTimer.Stop();

                notifyIcon.Icon = Resources.RCM_Logo_32x32Bad;
                HandleBadDNSDetectionUserNotification();

                return false;
            }

            return true;
        }

        private void HandleBadDNSDetectionUserNotification()
        {
            // The service stops first because the popup blocks until the user closes it.
            _rcmServiceHost.StopService();

            ShowPopupMessage.Invoke("Security Alert", "RCM has detected an issue with DNS lookup that may affect transaction processing. RCM is shutting down for security reasons. For more information, please see the Help guide section \"RCM DNS.\"");
        }
        #endregion

        #region UI Utility Methods

        private void SetupVisualCues()
        {
            // Runs after startup on Load and after each port dialog closes. The stopped branch
            // therefore shows its modal message box every time the service is not running at those
            // points.
            if (_rcmServiceHost.ServiceIsRunning)
            {
                if (Common.Utilities.Ioc.Container.Get<IBuildFlagTracker>().IsAlpha)
                {
                    Icon = Resources.RCM_Logo_Alpha;
                    notifyIcon.Icon = Resources.RCM_Logo_Alpha;
                }
                else
                {
                    Icon = Resources.RCM_Logo_32x32;
                    notifyIcon.Icon = Resources.RCM_Logo_32x32;
                }

                menuItemStatus.Text = "Service: " + "Running";
            }
            else
            {
                Icon = Resources.RCM_Logo_32x32Bad;
                notifyIcon.Icon = Resources.RCM_Logo_32x32Bad;
                menuItemStatus.Text = "Service: " + "Stopped";

                global::System.Windows.Forms.MessageBox.Show("RCM Service failed to start. Please check Port Configuration.", "RCM Start", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            UpdateSharedUserSettingsUiElements();
        }

        private void UpdateSharedUserSettingsUiElements()
        {
            // The shared-settings submenu and its separator are shown and enabled only in an
            // elevated process. The check marks below are updated in both cases.
            if (UserUtilities.IsProcessElevated)
            {
                toolStripSeparatorUserSettings.Visible = true;
                toolStripMenuItemSharedUserSettings.Visible = true;
                toolStripMenuItemSharedUserSettings.Enabled = true;
                toolStripMenuItemUserSpecificSettings.Enabled = true;
                toolStripMenuItemSystemWideSettings.Enabled = true;
            }
            else
            {
                toolStripSeparatorUserSettings.Visible = false;
                toolStripMenuItemSharedUserSettings.Visible = false;
                toolStripMenuItemSharedUserSettings.Enabled = false;
                toolStripMenuItemUserSpecificSettings.Enabled = false;
                toolStripMenuItemSystemWideSettings.Enabled = false;
            }

            // Both marks come from the stored scope, so at most one is checked.
            toolStripMenuItemSystemWideSettings.Checked = _sharedSettingsConfiguration.ScopeForUserSettings == SettingScope.Machine;
            toolStripMenuItemUserSpecificSettings.Checked = _sharedSettingsConfiguration.ScopeForUserSettings == SettingScope.User;
        }

        #endregion
    }
}
