/*
 * Describes the phone-home store: recording client reports, answering update queries, adding and
 * removing update records, and listing instance types. Callers dispose it when they are done.
 */
using System;
using System.Collections.Generic;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.PhoneHomeService.Implementations.Models.Response;

namespace Common.PhoneHomeService.BusinessLogic.Interfaces {
    public interface IPhoneHomeDatabase : IDisposable
    {
        /// <summary>
        /// In the implementation shown, each bool method returns false after catching an exception
        /// instead of throwing.
        /// </summary>
        bool HandleReportIn(ModelRequest request);
        ModelResponse CheckForUpdatesAndMessages(ModelRequest request);
        bool AddUpdates(List<ModelUpdateInfo> updates);
        bool RemoveAllUpdates();
        bool RemoveForUpdateType(int updateType);
        bool RemoveForBatch(string batch);
        bool RemoveForImport(List<ModelUpdateInfo> import);
        Dictionary<string, int> RetrieveInstanceTypes();
    }
}
