/*
 * Declares a warning prompt whose outcome is a chosen SettingScope, either Machine or User.
 */
namespace RcmInstallHelper.UI
{
    using Common.Utilities.Settings;

    internal interface ISharedSettingsWarningUi
    {
        SettingScope ScopeSelected { get; }

        void PromptUser();
    }
}
