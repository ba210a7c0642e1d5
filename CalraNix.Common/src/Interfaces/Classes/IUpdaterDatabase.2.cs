/*
 * Internal storage contract with several groups of operations: loading or recreating the database,
 * and reading and saving the settings and instance-type maps. It also tracks message notifications
 * through retry and acknowledgement by message id, records and updates installed applications, and
 * runs raw SQL text tagged with a SqlCommandType.
 */
using Common.Utilities.PhoneHome.Models;
using System.Collections.Generic;
using CalraNix.Common.Helper;

namespace CalraNix.Common.Interfaces.Classes
{
    internal interface IUpdaterDatabase
    {
        /// <summary>
        /// The flag defaults to false, so callers that omit it do not request recreation.
        /// </summary>
        void LoadDatabase(bool recreateDatabase = false);

        Dictionary<string, object> LoadSettings();
        Dictionary<string, int> LoadInstanceTypes();

        void SaveSettings(Dictionary<string, object> settings);
        void SaveInstanceTypes(Dictionary<string, int> instanceTypes);

        List<ModelMessageNotification> GetAllMessages();
        List<ModelMessageNotification> GetMessagesToSend();
        void LogMessage(ModelMessageNotification message);
        void SetMessageRetry(string messageId);
        void ClearMessageRetry(string messageId);
        void AcknowledgeMessage(string messageId);
        void RemoveAcknowledgeMessage(string messageId);

        List<Models.Utility.ModelInstalledApplication> GetInstalledApplications();
        void InsertInstalledApplication(Models.Utility.ModelInstalledApplication application);
        void UpdateInstalledApplication(Models.Utility.ModelInstalledApplication application);
        /// <summary>
        /// The command kind is passed next to the SQL text rather than taken from it.
        /// </summary>
        void ExecuteSql(SqlCommandType commandType, string sqlText);
    }
}
