/*
 * Contract for loading, editing and saving auto-update settings as strings.
 */
namespace CalraNix.Classes
{
    internal interface IAutoUpdatesConfigController
    {
        string StartTime { get; set; }
        string EndTime { get; set; }
        string DaysToInstall { get; set; }
        string WhenToInstall { get; set; }

        bool SaveDataToRegistry();
        void ReadDataFromRegistry();
    }
}
