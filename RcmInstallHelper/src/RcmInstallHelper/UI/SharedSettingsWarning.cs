/*
 * Shows the shared-settings prompt through an injected UI object, then applies the scope the user
 * picked to user settings. The prompt must finish before ScopeSelected is read.
 */
using Common.Utilities;
using Common.Utilities.Settings;

namespace RcmInstallHelper.UI
{
    internal class SharedSettingsWarning
    {
        private readonly ISharedSettingsWarningUi _uiElement;
        private readonly ISettingsConfiguration _configuration;

        public SharedSettingsWarning(ISharedSettingsWarningUi uiElement,  ISettingsConfiguration configuration)
        {
            _configuration = configuration;
            _uiElement = uiElement;
        }

        public void WarnUser()
        {
            _uiElement.PromptUser();
            // ScopeSelected is read only after PromptUser returns, so it reflects the user's
            // answer.
            _configuration.SetScopeForUserSettings(_uiElement.ScopeSelected);
        }
    }
}
