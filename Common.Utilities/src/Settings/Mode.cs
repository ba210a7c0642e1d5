using System;

namespace Common.Utilities.Settings
{
    /// <summary>
    /// Debug modes, read once per process from the machine registry value
    /// HKLM\Software\XLCloud\DebugMode: "Debug" turns on isDebug; "DebugSecure" turns on
    /// isDebugSecure and isDebug. Any other value, or none, leaves both off; nothing else turns
    /// them on.
    /// </summary>
    internal static class Mode
    {
        internal const string DebugModeSetting = @"Software\XLCloud\DebugMode";
        private const string FeatureSetPath = @"SOFTWARE\TelriLin\FeatureSet\";

        private static readonly string DebugModeValue = new RegistrySettings().Read(DebugModeSetting, SettingScope.Machine);

        public static readonly bool isDebugSecure = DebugModeValue == "DebugSecure";

        public static readonly bool isDebug = isDebugSecure || DebugModeValue == "Debug";

        /// <summary>
        /// A feature (debug flag) is on when the machine registry value
        /// SOFTWARE\TelriLin\FeatureSet\{feature} is "1" or "True"; it is read on every call.
        /// </summary>
        public static bool IsFeatureEnabled(string feature)
        {
            var value = new RegistrySettings().Read(FeatureSetPath + feature, SettingScope.Machine);
            return value == "1" || string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
        }
    }
}
