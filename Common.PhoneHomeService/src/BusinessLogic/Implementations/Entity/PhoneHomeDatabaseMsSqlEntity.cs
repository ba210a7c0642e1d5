/*
 * Records phone-home check-ins and answers update queries through one injected database context,
 * using Entity Framework entity states. A report-in adds or updates one PhoneHomeData row per
 * reported instance. An update check looks for an UpdateInfo row that matches the instance key and
 * current version, where stored "0" or empty values act as wildcards. The update methods add
 * UpdateInfo rows in bulk or delete them by filter. Every method uses the same Context field, so
 * Dispose must be called last; write methods catch their own errors and return false, while
 * CheckForUpdatesAndMessages and RetrieveInstanceTypes let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Common.PhoneHomeService.BusinessLogic.Interfaces;
using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.Helpers;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;

namespace Common.PhoneHomeService.BusinessLogic.Implementations.Entity
{
    public class PhoneHomeDatabaseMsSqlEntity : IPhoneHomeDatabase, IDisposable
    {
        /// <summary>
        /// This is the only state the class holds. Dispose disposes it, so the instance owns the
        /// context it was given.
        /// </summary>
        internal IDatabaseContext Context;

        #region Constructor

        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public PhoneHomeDatabaseMsSqlEntity(IDatabaseContext context)
        {
            Context = context;
        }

        #endregion

        #region Destructor

        /// <inheritdoc />
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The null-conditional lets Dispose run twice, and clearing the field turns the second
            // call into a no-op. After disposal, write methods return false and the other methods
            // throw.
            Context?.Dispose();
            Context = null;
        }

        #endregion

        #region Instance

        #region PhoneHome

        /// <inheritdoc />
        /// <summary>
        /// Handle Report In
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool HandleReportIn(ModelRequest request)
        {
            // The catch covers the whole loop, including a null request. Because changes are saved
            // once per instance, a false result can follow rows that were already committed.
            try
            {
                foreach (var instance in request.Instances)
                {
                    // All six key fields must match exactly here, with no "0" wildcards. The
                    // update lookup below is looser.
                    var inDb = Context.PhoneHomeData
                        .FirstOrDefault(p => p.InstanceTypeId == instance.InstanceType &&
                                             p.Id1 == instance.Id1 && p.Id2 == instance.Id2 && p.Id3 == instance.Id3 &&
                                             p.Id4 == instance.Id4 && p.InstanceId == instance.InstanceInformation.InstanceId);

                    if (inDb == null)
                    {
                        inDb = Accessors.EntityToModelConverters.ConvertModelInstanceToPhdEntity(instance,
                            new ModelPhoneHomeData());
                        // FirstPhoneHome is stamped only when the row is created, using local
                        // time. Later report-ins keep the original value.
                        inDb.FirstPhoneHome = DateTime.Now;
                        inDb.ClientIp = request.ClientIp;

                        Context.PhoneHomeData.Add(inDb);
                    }
                    else
                    {
                        // The return value is unused here, so the existing row changes only
                        // through what the converter sets on inDb.
                        Accessors.EntityToModelConverters.ConvertModelInstanceToPhdEntity(instance, inDb);
                        inDb.ClientIp = request.ClientIp;
                    }

                    // An Id of 0 marks a row that has not been saved yet. For example, a new row
                    // (Id 0) becomes Added, while a row loaded with Id 42 becomes Modified.
                    Context.SetEntryState(inDb, inDb.Id == 0 ? EntityState.Added : EntityState.Modified);
                    // Saving inside the loop costs one round trip per instance. If the third save
                    // fails, the first two instances stay saved.
                    Context.SaveChanges();
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // The message and stack trace are joined with no separator.
                Accessors.ServiceLogger.Error(ex.Message + ex.StackTrace);

                return false;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Check For Updates And Messages
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ModelResponse CheckForUpdatesAndMessages(ModelRequest request)
        {
            // A null request produces an empty response object, not an exception.
            var toReturn = new ModelResponse();

            if (request == null)
            {
                Accessors.ServiceLogger.Error("Request is null");

                return toReturn;
            }

            foreach (var instance in request.Instances)
            {
                // Type, Id1 and CurrentVersion must match exactly. A stored Id2, Id3 or Id4 of
                // "0", or an empty InstanceId, matches any value. For example, a row with Id2 "0"
                // and Id3 "7" matches an instance with Id2 "5" and Id3 "7". The query sets no
                // order, so when several rows match, the database decides which one is returned.
                var inDb = Context.UpdateInfo
                    .FirstOrDefault(p => p.InstanceTypeId == instance.InstanceType &&
                                         p.Id1 == instance.Id1 &&
                                         ((p.Id2 == instance.Id2) || (p.Id2 == "0")) && 
                                         ((p.Id3 == instance.Id3) || (p.Id3 == "0")) && 
                                         ((p.Id4 == instance.Id4) || (p.Id4 == "0")) && 
                                         (p.InstanceId == instance.InstanceInformation.InstanceId || p.InstanceId == string.Empty) &&
                                         p.CurrentVersion == instance.InstanceInformation.InstanceVersion);

                var currentInstance = new ModelResponseData();

                // With no matching row, the reply echoes the instance identifiers and status No,
                // and leaves the update fields unset.
                if (inDb == null)
                {
                    currentInstance.ResponseStatus = PhoneHomeResponseStatus.No;
                    currentInstance.InstanceType = instance.InstanceType.ToString();
                    currentInstance.Id1 = instance.Id1;
                    currentInstance.Id2 = instance.Id2;
                    currentInstance.Id3 = instance.Id3;
                    currentInstance.Id4 = instance.Id4;

                    toReturn.Responses.Add(currentInstance);
                    
                    continue;
                }
                
                currentInstance.UpdateId = inDb.Id;
                // UpdateTypeId is cast straight to the enum, so stored update type numbers must
                // match PhoneHomeResponseStatus values.
                currentInstance.ResponseStatus = (PhoneHomeResponseStatus)inDb.UpdateTypeId;
                currentInstance.InstanceType = instance.InstanceType.ToString();
                currentInstance.Id1 = instance.Id1;
                currentInstance.Id2 = instance.Id2;
                currentInstance.Id3 = instance.Id3;
                currentInstance.Id4 = instance.Id4;
                currentInstance.CurrentVersion = inDb.CurrentVersion;
                currentInstance.UpdateVersion = inDb.UpdateVersion;
                currentInstance.FileUrl = inDb.FileUrl;
                currentInstance.Message = inDb.Message;

                toReturn.Responses.Add(currentInstance);
            }

            return toReturn;
        }

        #endregion

        #region Updates

        /// <inheritdoc />
        /// <summary>
        /// Add Updates
        /// </summary>
        /// <param name="updates"></param>
        /// <returns></returns>
        public bool AddUpdates(List<ModelUpdateInfo> updates)
        {
            try
            {
                // Every row is stamped and marked Added, then saved with one SaveChanges after the
                // loop. Any exception is swallowed without logging and becomes false.
                foreach (var info in updates)
                {
                    info.DateEntryAdded = DateTime.Now;
                    Context.UpdateInfo.Add(info);
                    Context.SetEntryState(info, EntityState.Added);
                }
                Context.SaveChanges();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        /// <summary>
        /// Remove All Updates
        /// </summary>
        /// <returns></returns>
        public bool RemoveAllUpdates()
        {
            try
            {
                // Enumerating the set loads every UpdateInfo row before marking each one Deleted.
                // A single SaveChanges applies the deletions, and an empty table still returns
                // true.
                foreach (var info in Context.UpdateInfo)
                {
                    Context.SetEntryState(info, EntityState.Deleted);
                }
                Context.SaveChanges();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        /// <summary>
        /// Remove For Update Type
        /// </summary>
        /// <param name="updateType"></param>
        /// <returns></returns>
        public bool RemoveForUpdateType(int updateType)
        {
            try
            {
                // Only rows whose UpdateTypeId equals the argument are loaded and marked Deleted,
                // then saved together.
                foreach (var info in Context.UpdateInfo.Where(p => p.UpdateTypeId == updateType))
                {
                    Context.SetEntryState(info, EntityState.Deleted);
                }
                Context.SaveChanges();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        /// <summary>
        /// Remove For Batch
        /// </summary>
        /// <param name="batch"></param>
        /// <returns></returns>
        public bool RemoveForBatch(string batch)
        {
            try
            {
                // Batch matching uses plain equality, so only rows with exactly this batch string
                // are removed.
                foreach (var info in Context.UpdateInfo.Where(p => p.Batch == batch))
                {
                    Context.SetEntryState(info, EntityState.Deleted);
                }
                Context.SaveChanges();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        /// <summary>
        /// Remove For Import
        /// </summary>
        /// <param name="import"></param>
        /// <returns></returns>
        public bool RemoveForImport(List<ModelUpdateInfo> import)
        {
            try
            {
                foreach (var info in import)
                {
                    // Here an InstanceId of "0" is the wildcard, not the empty string used in
                    // CheckForUpdatesAndMessages. Only the first matching row per import item is
                    // deleted, and items with no match are skipped.
                    var uid = Context.UpdateInfo.FirstOrDefault(p =>
                        p.InstanceTypeId == info.InstanceTypeId &&
                        p.Id1 == info.Id1 &&
                        ((p.Id2 == info.Id2) || (p.Id2 == "0")) &&
                        ((p.Id3 == info.Id3) || (p.Id3 == "0")) &&
                        ((p.Id4 == info.Id4) || (p.Id4 == "0")) &&
                        (p.InstanceId == info.InstanceId || p.InstanceId == "0"));

                    if (uid == null)
                    {
                        continue;
                    }

                    Context.SetEntryState(uid, EntityState.Deleted);
                    // Saving per item means that an error on a later item leaves earlier deletions
                    // committed while the method returns false.
                    Context.SaveChanges();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion

        #region InstanceTypes

        /// <inheritdoc />
        /// <summary>
        /// Retrieve Instance Types
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, int> RetrieveInstanceTypes()
        {
            // Rows with Id 0 or below are left out. ToDictionary throws if two remaining rows
            // share an InstanceType, and that exception is not caught here.
            return Context.InstanceTypes.Where(p => p.Id > 0).ToDictionary(p => p.InstanceType, p => p.Id);
        }

        #endregion

        #endregion
    }
}
