using System.Windows.Forms;
using Common.Utilities.Settings;

namespace RcmInstallHelper.UI
{
    /// <summary>
    /// Asks with a message box whether RCM's settings are shared by every user of the machine.
    /// </summary>
    internal class SharedSettingsWarningUi : ISharedSettingsWarningUi
    {
        public SettingScope ScopeSelected { get; private set; }

        /// <summary>
        /// Yes shares the settings machine-wide; No (or closing the box) keeps them per user.
        /// </summary>
        public void PromptUser()
        {
            var answer = MessageBox.Show(
                "This computer is used by several users at once (terminal server). Should RCM's settings be shared by all users (System Wide)?\n\nChoose No to keep them separate for each user (User Specific).",
                "RCM Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            ScopeSelected = answer == DialogResult.Yes ? SettingScope.Machine : SettingScope.User;
        }
    }
}
