using Common.Utilities.Settings;
using RcmInstallHelper.UI;

namespace RcmInstallHelper.Settings
{
    /// <summary>
    /// Sets where user settings are kept (HKCU per user, or shared machine-wide) while RCM is
    /// installed.
    /// </summary>
    internal class SetSharedSettingsDurringInstallation
    {
        private readonly ISharedSettingsWarningUi _warningUi;
        private readonly ISettingsConfiguration _configuration;

        public SetSharedSettingsDurringInstallation(ISharedSettingsWarningUi warningUi, ISettingsConfiguration configuration)
        {
            _warningUi = warningUi;
            _configuration = configuration;
        }

        /// <summary>
        /// A silent install, or one outside a terminal-server session, takes the scope it was given.
        /// An interactive install on a terminal server, whose users share one machine, asks the
        /// installer which scope to use instead.
        /// </summary>
        public void UpdateSharedSettings(bool silentMode, SettingScope scope, bool terminalServerSession)
        {
            if (!silentMode && terminalServerSession)
            {
                new SharedSettingsWarning(_warningUi, _configuration).WarnUser();
                return;
            }

            _configuration.SetScopeForUserSettings(scope);
        }
    }
}
