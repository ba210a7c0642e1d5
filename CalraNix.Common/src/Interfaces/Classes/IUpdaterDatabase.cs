/*
 * Declares the updater's local store, which holds three kinds of data. Phone-home settings and
 * instance types are kept as dictionaries, notification messages carry retry and acknowledgement
 * state, and installed application records can be inserted or updated.
 */
using System.Collections.Generic;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Helper;
using CalraNix.Common.Models.Utility;

namespace CalraNix.Common.Interfaces.Classes
{
    internal interface IUpdaterDatabase
    {
        /// <summary>
        /// A caller that passes no argument gets recreateDatabase set to false.
        /// </summary>
        void LoadDatabase(bool recreateDatabase = false);

        // Phone Home Configuration
        Dictionary<string, object> LoadSettings();
        Dictionary<string, int> LoadInstanceTypes();
        void SaveSettings(Dictionary<string, object> settings);
        void SaveInstanceTypes(Dictionary<string, int> instanceTypes);
        
        // Message Handling
        List<ModelMessageNotification> GetAllMessages();
        List<ModelMessageNotification> GetMessagesToSend();
        void LogMessage(ModelMessageNotification message);
        /// <summary>
        /// Messages are addressed by their string id, both when retry state is set or cleared and
        /// when an acknowledgement is added or removed.
        /// </summary>
        void SetMessageRetry(string messageId);
        void ClearMessageRetry(string messageId);
        void AcknowledgeMessage(string messageId);
        void RemoveAcknowledgeMessage(string messageId);
        
        // Installed Applications
        List<ModelInstalledApplication> GetInstalledApplications();
        void InsertInstalledApplication(ModelInstalledApplication application);
        void UpdateInstalledApplication(ModelInstalledApplication application);
        /// <summary>
        /// ExecuteSql takes the statement kind apart from the raw SQL text.
        /// </summary>
        void ExecuteSql(SqlCommandType commandType, string sqlText);
    }
}
