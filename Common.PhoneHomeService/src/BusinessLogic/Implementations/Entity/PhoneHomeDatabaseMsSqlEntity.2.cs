/*
 * Stores client phone-home reports and update records through an injected database context, and
 * answers each reported instance with a matching update if one exists. HandleReportIn inserts or
 * refreshes one phone-home row per instance, keyed exactly on instance type, the four ids and
 * instance id. CheckForUpdatesAndMessages and RemoveForImport look up update rows in which "*" in
 * Id2, Id3, Id4 or InstanceId matches any value. The add and remove methods maintain those update
 * rows. All methods share Context, which Dispose releases and sets to null, and most catch
 * exceptions and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Common.PhoneHomeService.Accessors;
using Common.PhoneHomeService.BusinessLogic.Interfaces;
using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.PhoneHomeService.Interfaces.Models.Response;
using Common.PhoneHomeService.Helpers;

namespace Common.PhoneHomeService.BusinessLogic.Implementations.Entity 
{
    public class PhoneHomeDatabaseMsSqlEntity : IPhoneHomeDatabase, IDisposable 
    {
        /// <summary>
        /// Set once by the constructor and shared by every method; Dispose sets it to null, so any
        /// call after disposal finds no context.
        /// </summary>
        internal IDatabaseContext Context;

        public PhoneHomeDatabaseMsSqlEntity(IDatabaseContext context) 
        {
            Context = context;
        }

        public void Dispose() 
        {
            // The null check lets Dispose be called more than once without disposing the context
            // twice.
            if (Context != null)
            {
                Context.Dispose();
                Context = null;
            }
        }

        #region Common Functions

        /// <summary>
        /// Saves after each instance, so if a later instance throws, the earlier ones stay stored
        /// while the method still returns false.
        /// </summary>
        public bool HandleReportIn(ModelRequest request) 
        {
            try 
            {
                foreach (var instance in request.Instances) 
                {
                    // Every key must match exactly here, with no "*" wildcard as in the update
                    // lookups below.
                    var existingInstance = Context.PhoneHomeData.FirstOrDefault(
                        phd => phd.InstanceTypeId == instance.InstanceType
                            && phd.Id1 == instance.Id1
                            && phd.Id2 == instance.Id2
                            && phd.Id3 == instance.Id3
                            && phd.Id4 == instance.Id4
                            && phd.InstanceId == instance.InstanceInformation.InstanceId
                        );

                    if (existingInstance == null) 
                    {
                        existingInstance = EntityToModelConverters.ConvertModelInstanceToPhdEntity(instance, new ModelPhoneHomeData());
                        // FirstPhoneHome is set only when the row is created, so later reports
                        // keep the first time seen.
                        existingInstance.FirstPhoneHome = DateTime.Now;
                        existingInstance.ClientIp = request.ClientIp;
                        Context.PhoneHomeData.Add(existingInstance);
                    }
                    else 
                    {
                        EntityToModelConverters.ConvertModelInstanceToPhdEntity(instance, existingInstance);
                        existingInstance.ClientIp = request.ClientIp;
                    }

                    // A row whose Id is still 0 is marked Added; any other row is marked Modified,
                    // so the converted values are written back over the stored row.
                    Context.SetEntryState(existingInstance,
                        existingInstance.Id == 0 ? EntityState.Added : EntityState.Modified
                        );

                    Context.SaveChanges();
                }
            }
            catch (Exception ex) 
            {
                ServiceLogger.Error("Issue during PhoneHome: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null request yields an empty response. Otherwise there is one response item per
        /// instance, in request order. Exceptions are not caught here and reach the caller.
        /// </summary>
        public ModelResponse CheckForUpdatesAndMessages(ModelRequest request) 
        {
            var response = new ModelResponse();

            if (request == null)
            {
                ServiceLogger.Error("Empty Request Sent");
                return response;
            }

            foreach (var instance in request.Instances) 
            {
                // InstanceType, Id1 and CurrentVersion must match exactly, and a stored "*"
                // matches anything. For example, a row with Id2 "*" and Id3 "B" matches an
                // instance with Id2 "X" and Id3 "B" but not one with Id3 "C". Which of several
                // matching rows is returned is not fixed by any ordering here.
                var update = Context.UpdateInfo.FirstOrDefault(up =>
                    up.InstanceTypeId == instance.InstanceType &&
                    up.Id1 == instance.Id1 &&
                    (up.Id2 == instance.Id2 || up.Id2 == "*") &&
                    (up.Id3 == instance.Id3 || up.Id3 == "*") &&
                    (up.Id4 == instance.Id4 || up.Id4 == "*") &&
                    (up.InstanceId == instance.InstanceInformation.InstanceId || up.InstanceId == "*") &&
                    up.CurrentVersion == instance.InstanceInformation.InstanceVersion);

                var responseItem = new ModelResponseData();
                // With no matching update, the item carries status No and only echoes the
                // instance's identifiers.
                if (update == null) 
                {
                    responseItem.ResponseStatus = PhoneHomeResponseStatus.No;
                    responseItem.InstanceType = instance.InstanceType.ToString();
                    responseItem.Id1 = instance.Id1;
                    responseItem.Id2 = instance.Id2;
                    responseItem.Id3 = instance.Id3;
                    responseItem.Id4 = instance.Id4;
                }
                else 
                {
                    responseItem.UpdateId = update.Id;
                    // The stored update type id is cast straight to the response status, so type
                    // ids must equal the enum's numeric values.
                    responseItem.ResponseStatus = (PhoneHomeResponseStatus)update.UpdateTypeId;
                    responseItem.InstanceType = instance.InstanceType.ToString();
                    responseItem.Id1 = instance.Id1;
                    responseItem.Id2 = instance.Id2;
                    responseItem.Id3 = instance.Id3;
                    responseItem.Id4 = instance.Id4;
                    responseItem.CurrentVersion = update.CurrentVersion;
                    responseItem.UpdateVersion = update.UpdateVersion;
                    responseItem.FileUrl = update.FileUrl;
                    responseItem.Message = update.Message;
                }

                response.Responses.Add(responseItem);
            }

            return response;
        }

        /// <summary>
        /// Stamps each caller-supplied object with the current time and saves all of them in one
        /// SaveChanges call, so a failure returns false for the whole list.
        /// </summary>
        public bool AddUpdates(List<ModelUpdateInfo> updates) 
        {
            try 
            {
                foreach (var update in updates) 
                {
                    update.DateEntryAdded = DateTime.Now;
                    Context.UpdateInfo.Add(update);
                    Context.SetEntryState(update, EntityState.Added);
                }
                Context.SaveChanges();

                return true;
            }
            catch (Exception) 
            {
                return false;
            }
        }

        /// <summary>
        /// Marks every stored update row as deleted and saves once, returning true even when the
        /// table is empty.
        /// </summary>
        public bool RemoveAllUpdates() 
        {
            try 
            {
                foreach (var entity in Context.UpdateInfo)
                {
                    Context.SetEntryState(entity, EntityState.Deleted);
                }
                Context.SaveChanges();

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every update row with the given type id; no matching row still returns true.
        /// </summary>
        public bool RemoveForUpdateType(int updateType) 
        {
            try 
            {
                foreach (var update in Context.UpdateInfo.Where(u => u.UpdateTypeId == updateType)) 
                {
                    Context.SetEntryState(update, EntityState.Deleted);
                }
                Context.SaveChanges();

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every update row whose Batch equals the argument, with a single save at the end.
        /// </summary>
        public bool RemoveForBatch(string batch) 
        {
            try 
            {
                foreach (var update in Context.UpdateInfo.Where(u => u.Batch == batch)) 
                {
                    Context.SetEntryState(update, EntityState.Deleted);
                }
                Context.SaveChanges();

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Each import item deletes at most one stored row, the first match found. The wildcard
        /// applies to the stored row, so a row with Id2 "*" is removed by an item with any Id2.
        /// Versions are not compared. Each deletion is saved at once, so deletions made before an
        /// exception stay saved.
        /// </summary>
        public bool RemoveForImport(List<ModelUpdateInfo> import) 
        {
            try 
            {
                foreach (var info in import) 
                {
                    var matchingInfo = Context.UpdateInfo.FirstOrDefault(
                        phd => phd.InstanceTypeId == info.InstanceTypeId
                            && phd.Id1 == info.Id1
                            && (phd.Id2 == info.Id2 || phd.Id2 == "*")
                            && (phd.Id3 == info.Id3 || phd.Id3 == "*")
                            && (phd.Id4 == info.Id4 || phd.Id4 == "*")
                            && (phd.InstanceId == info.InstanceId || phd.InstanceId == "*")
                        );

                    if (matchingInfo != null)
                    {
                        Context.SetEntryState(matchingInfo, EntityState.Deleted);
                        Context.SaveChanges();
                    }
                }

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Maps each instance-type name to its id and skips ids of 0 or below. Duplicate names make
        /// ToDictionary throw, and this method does not catch that.
        /// </summary>
        public Dictionary<string, int> RetrieveInstanceTypes() 
        {
            return Context.InstanceTypes
                .Where(c => c.Id > 0)
                .ToDictionary(p => p.InstanceType, p => p.Id);
        }

        #endregion

    }

}
