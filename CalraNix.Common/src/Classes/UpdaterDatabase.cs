/*
 * Stores the updater's settings, instance-type map, notification messages and
 * installed-application records in a local database file, which is created from an embedded
 * resource when it is missing or when a rebuild is asked for. Each method describes its statement
 * as a ModelSqlCommand whose names come from PhoneHomeSystemService members, renders it with
 * GetCommandText and passes the text to ExecuteSql on the shared _simpleSqlite connection. Reading
 * methods then step through the result with Fetch and the typed getters and end with CloseCommand.
 * The message methods call LoadDatabase themselves when _simpleSqlite is null, while
 * GetInstalledApplications returns null in that case. Times are written and parsed with the
 * invariant culture, so stored text reads back the same under any machine locale.
 */
using Common.Data.Utilities;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;
using CalraNix.Common.Helper;
using CalraNix.Common.Implementations.PhoneHomeSystems;
using CalraNix.Common.Interfaces.Classes;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace CalraNix.Common.Classes
{
    internal partial class UpdaterDatabase : IUpdaterDatabase
    {
        /// <summary>
        /// Nullable and writable because the message methods test it for null and then fall back to
        /// LoadDatabase. Every statement in this class runs on this one connection.
        /// </summary>
        private ISimpleSqlite? _simpleSqlite;
        /// <summary>
        /// Encrypts the four Id values on insert and decrypts them when application rows are read.
        /// </summary>
        private readonly EncryptionUtilities _encryptionUtilities = new();
        private readonly ILogger _logger;
        /// <summary>
        /// Used only by LoadDatabase, to check for the database file and to create it.
        /// </summary>
        private readonly IFile _file;

        /// <summary>
        /// Resolves the logger, the SQLite wrapper and the file abstraction from the container
        /// without opening anything. LoadDatabase must run before LoadSettings, LoadInstanceTypes,
        /// the save methods and the installed-application insert and update, because none of these
        /// open the database themselves.
        /// </summary>
        public UpdaterDatabase()
        {
            _logger = Container.Get<ILogger>(PhoneHomeSystemService.ApplicationManager_ClassLoaded);
            _simpleSqlite = Container.Get<ISimpleSqlite>();
            _file = Container.Get<IFile>();
        }

        public void LoadDatabase(bool recreateDatabase = false)
        {
            // A missing file, or recreateDatabase set to true, causes Resources.CalraNixSettings
            // to be written to Constants.SettingsDatabaseLocation. A rebuild therefore replaces
            // whatever the previous file at that path held.
            if (!_file.Exists(Constants.SettingsDatabaseLocation) || recreateDatabase)
            {
                _file.WriteAllBytes(Constants.SettingsDatabaseLocation, Resources.CalraNixSettings);
            }
            // Open runs after the file step, so a file exists at the location. The ! only silences
            // the nullable warning on the location; Open receives the value unchanged.
            _simpleSqlite.Open(Constants.SettingsDatabaseLocation!);

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LoadDatabase, LoggingLevel.Debug);
        }

        /// <summary>
        /// Loads settings rows into a dictionary of stored strings typed as object. SaveSettings
        /// converts the values back to text with ToString.
        /// </summary>
        public Dictionary<string, object> LoadSettings()
        {
            Dictionary<string, object> returnValue = new Dictionary<string, object>();

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LoadSettings, LoggingLevel.Debug);


            var cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_LoadSettings)
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_LoadSettings, string.Empty }
                }
            };

            // The select text runs and its rows are read through the same _simpleSqlite instance.
            // The Fetch loop below must therefore finish, and CloseCommand must run, before
            // another statement is issued.
            this.ExecuteSql(SqlCommandType.Select, cmd.GetCommandText());

            // Each fetched row adds one entry with Dictionary.Add, which throws ArgumentException
            // when the key is already present. If no rows come back, the dictionary is empty.
            while (_simpleSqlite.Fetch())
            {
                returnValue.Add(PhoneHomeSystemService.UpdaterDatabase_LoadSettings, _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_LoadSettings));
            }
            _simpleSqlite.CloseCommand();


            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LoadSettings, LoggingLevel.Debug);
            return returnValue;
        }

        /// <summary>
        /// For every row, maps the text read under UpdaterDatabase_LoadInstanceTypesName to the
        /// integer read under UpdaterDatabase_LoadInstanceTypesMask.
        /// </summary>
        public Dictionary<string, int> LoadInstanceTypes()
        {
            Dictionary<string, int> returnValue = new Dictionary<string, int>();

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LoadInstanceTypes, LoggingLevel.Debug);


            var cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_LoadInstanceTypesName)
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_LoadInstanceTypesName, string.Empty }
                }
            };

            this.ExecuteSql(SqlCommandType.Select, cmd.GetCommandText());

            while (_simpleSqlite.Fetch())
            {
                // Two rows carrying the same name make Dictionary.Add throw ArgumentException, so
                // names must be unique among the stored rows.
                returnValue.Add(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_LoadInstanceTypesName), _simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_LoadInstanceTypesMask));
            }
            // Closes the select after the last row, so the next statement starts on a released
            // command.
            _simpleSqlite.CloseCommand();


            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LoadInstanceTypes, LoggingLevel.Debug);
            return returnValue;
        }


        /// <summary>
        /// Writes every setting as a string through one Update command. The dictionary keys become
        /// the parameter names, and no WhereClause is set.
        /// </summary>
        public void SaveSettings(Dictionary<string, object> settings)
        {
            Dictionary<string, string> insertParams = new();

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SaveSettings, LoggingLevel.Debug);

            foreach (var kp in settings)
            {
                // Each value is formatted by its own ToString, so numbers and dates use the
                // current culture. A null value throws NullReferenceException before the command
                // is built.
                insertParams.Add(kp.Key, kp.Value.ToString());
            }

            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_SaveSettings)
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = insertParams
            };
            this.ExecuteSql(SqlCommandType.Update, cmd.GetCommandText());

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SaveSettings, LoggingLevel.Debug);
        }


        /// <summary>
        /// Rewrites the instance types with one Delete command followed by one Insert per entry,
        /// each issued through its own ExecuteSql call. An empty dictionary results in the delete
        /// alone.
        /// </summary>
        public void SaveInstanceTypes(Dictionary<string, int> instanceTypes)
        {
            ModelSqlCommand cmd = new (PhoneHomeSystemService.UpdaterDatabase_SaveInstanceTypes)
            {
                CommandType = SqlCommandType.Delete
            };

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SaveInstanceTypesDelete, LoggingLevel.Debug);
            
            // The delete is issued before the loop, so it runs no matter how many entries follow.
            this.ExecuteSql(SqlCommandType.Delete, cmd.GetCommandText());

            
            // A new parameter dictionary and a new command are built for each entry. Key and value
            // are turned into text with ToString, so an int value of 12 is written as "12".
            foreach (var kp in instanceTypes)
            {
                Dictionary<string, string> insertParams = new();
                insertParams.Add(PhoneHomeSystemService.UpdaterDatabase_SaveInstanceTypes, kp.Key.ToString());
                insertParams.Add(PhoneHomeSystemService.UpdaterDatabase_SaveInstanceTypes, kp.Value.ToString());

                cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_SaveInstanceTypes)
                {
                    CommandType = SqlCommandType.Insert,
                    CommandParameters = insertParams
                };
                // SqlCommandType.Update is passed as the type argument, while the command text
                // comes from cmd, whose CommandType is Insert.
                this.ExecuteSql(SqlCommandType.Update, cmd.GetCommandText());
            }

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SaveInstanceTypes, LoggingLevel.Debug);
        }


        /// <summary>
        /// Returns every message row the select yields, with no WhereClause. The acknowledgement
        /// flag and the type are read along with the text fields.
        /// </summary>
        public List<ModelMessageNotification> GetAllMessages()
        {
            List<ModelMessageNotification> returnValue = new List<ModelMessageNotification>();

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages, LoggingLevel.Debug);


            var cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages)
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_GetAllMessages, string.Empty }
                }
            };

            this.ExecuteSql(cmd.CommandType, cmd.GetCommandText());

            while (_simpleSqlite.Fetch())
            {
                // MessageType is a plain cast from the stored integer, so a number with no named
                // enum member passes through unchecked. Acknowledged is Convert.ToBoolean of an
                // int: 0 is false, and any non-zero value such as 1 is true.
                returnValue.Add(new ModelMessageNotification
                {
                    MessageId = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages),
                    MessageType = (MessageType)_simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages),
                    MessageContent = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages),
                    Path = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages),
                    Acknowledged = Convert.ToBoolean(_simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages))
                });

                // This debug line reads from the current row, so it has to stay before the next
                // Fetch.
                _logger.Log(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages + _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages), LoggingLevel.Debug);
            }
            // Releases the select once every row has been turned into a notification.
            _simpleSqlite.CloseCommand();

            
            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_GetAllMessages, LoggingLevel.Debug);
            return returnValue;
        }

        /// <summary>
        /// Gathers the messages whose stored time has been reached. The WhereClause narrows the
        /// select, and each returned row is then compared with DateTime.Now in code.
        /// </summary>
        public List<ModelMessageNotification> GetMessagesToSend()
        {
            List<ModelMessageNotification> returnValue = new List<ModelMessageNotification>();
            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend)
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend, string.Empty }
                },
                WhereClause = new()
                {
                    string.Format(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend, PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend)
                }
            };

            ExecuteSql(cmd.CommandType, cmd.GetCommandText());
            while (_simpleSqlite.Fetch())
            {
                // The blank test runs first and short-circuits the ||, so Convert.ToDateTime never
                // sees an empty string; !(now >= t) is true while the time is still in the future.
                // A row stamped five minutes ahead is skipped until those five minutes pass, while
                // a past stamp is returned. Text that cannot be parsed throws FormatException.
                if (string.IsNullOrWhiteSpace(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend)) ||
                    !(DateTime.Now >= Convert.ToDateTime(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend), CultureInfo.InvariantCulture)))
                {
                    continue;
                }

                // Acknowledged is not set here, so these notifications keep the model's default
                // for it.
                returnValue.Add(new ModelMessageNotification
                {
                    MessageId = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend),
                    MessageType = (MessageType)_simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend),
                    MessageContent = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend),
                    Path = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend)
                });

                _logger.Log(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSendForLog + _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetMessagesToSend), LoggingLevel.Debug);
            }

            _simpleSqlite.CloseCommand();

            return returnValue;
        }

        /// <summary>
        /// Reads a count for message.MessageId. A count above zero reschedules the existing row to
        /// now plus Constants.MessageRetryMinutes and returns. Any other outcome, including the
        /// query returning no row at all, inserts a new row.
        /// </summary>
        public void LogMessage(ModelMessageNotification message)
        {

            // Starting at 0 makes the insert the default path when the count query returns no row.
            int instanceCount = 0;
            // When no connection object exists, LoadDatabase is attempted once. If _simpleSqlite
            // is still null afterwards, the method logs and returns without touching the database.
            if (_simpleSqlite is null)
            {
                LoadDatabase(false);
                if (_simpleSqlite is null)
                {
                    _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LogMessage, LoggingLevel.Debug);
                    return;
                }
            }

            // The WhereClause is formatted with message.MessageId, so the count refers only to
            // rows carrying that id.
            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_LogMessageCount)
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, string.Empty }
                },
                WhereClause = new()
                {
                    string.Format(PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, message.MessageId)
                }
            };
            this.ExecuteSql(cmd.CommandType, cmd.GetCommandText());

            // The count is read by the name PhoneHomeSystemService.IntegerZero, and CloseCommand
            // follows right away, so the count select is released before the update or insert
            // below is issued.
            if (_simpleSqlite.Fetch())
            {
                instanceCount = _simpleSqlite.GetInt32(PhoneHomeSystemService.IntegerZero);
                _simpleSqlite.CloseCommand();

                _logger.Log(instanceCount + PhoneHomeSystemService.UpdaterDatabase_LogMessageComplete + message.MessageId, LoggingLevel.Debug);
            }

            // Any positive count, for example 1, takes this update branch instead of inserting a
            // second row for the same id.
            if (instanceCount > 0)
            {
                // The new time is formatted with CultureInfo.InvariantCulture, so
                // GetMessagesToSend, which parses with the same culture, reads it back identically
                // on any locale. With a 30-minute interval, a call at 10:00 stores 10:30.
                cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_LogMessageCount)
                {
                    CommandType = SqlCommandType.Update,
                    CommandParameters = new()
                    {
                        { PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, DateTime.Now.AddMinutes(Constants.MessageRetryMinutes).ToString(CultureInfo.InvariantCulture) },
                        { PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, PhoneHomeSystemService.UpdaterDatabase_LogMessageCount}
                    },
                    WhereClause = new()
                    {
                        string.Format(PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, message.MessageId)
                    }
                };
                this.ExecuteSql(cmd.CommandType, cmd.GetCommandText());
                // Returning here skips the insert, so an existing message is rescheduled instead
                // of duplicated.
                return;
            }

            // The new row gets the id, the type as an invariant integer string, the product,
            // content and path, the current time in invariant format, an empty string, the
            // postpone count and two fixed values. The ! operators only silence nullable warnings;
            // they do not turn null into anything else.
            ModelSqlCommand insertCmd = new(PhoneHomeSystemService.UpdaterDatabase_LogMessage)
            {
                CommandType = SqlCommandType.Insert,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, message.MessageId },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, ((int)message.MessageType).ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, message.MessageProduct! },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, message.MessageContent },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, message.Path! },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, DateTime.Now.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, "" },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, PhoneHomeSystemService.UpdaterDatabase_CommandParameters },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, message.MaximumPostponeCount.ToString()! },
                    { PhoneHomeSystemService.UpdaterDatabase_CommandParameters, PhoneHomeSystemService.UpdaterDatabase_CommandParameters }
                }
            };

            ExecuteSql(insertCmd.CommandType, insertCmd.GetCommandText());

            // Logged only after the insert has been issued, with the message id appended.
            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LogMessageComplete + message.MessageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Writes messageContent into one field of the row for messageId. ClearMessageRetry passes
        /// an empty string and SetMessageRetry a future time; only a non-blank value goes on to
        /// call RemoveAcknowledgeMessage.
        /// </summary>
        private void SetTable(string messageId, string messageContent)
        {

            // Uses the same guard as the other message methods: one LoadDatabase attempt, then a
            // warning and an early return if _simpleSqlite is still null.
            if (_simpleSqlite is null)
            {
                LoadDatabase(false);
                if (_simpleSqlite is null)
                {
                    _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SetTable, LoggingLevel.Warning);
                    return;
                }
            }

            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_SetTable)
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_SetTable, messageContent }
                },
                WhereClause = new()
                {
                    string.Format(PhoneHomeSystemService.UpdaterDatabase_SetTable, PhoneHomeSystemService.UpdaterDatabase_SetTable, messageId)
                }
            };
            ExecuteSql(cmd.CommandType, cmd.GetCommandText());

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SetTable, LoggingLevel.Debug);

            // An empty or whitespace value skips this second step. Anything else, such as a retry
            // time, runs RemoveAcknowledgeMessage as a separate statement after the first update.
            if (!string.IsNullOrWhiteSpace(messageContent))
            {
                RemoveAcknowledgeMessage(messageId);
                _logger.Log(PhoneHomeSystemService.UpdaterDatabase_SetTable, LoggingLevel.Debug);
            }
        }

        /// <summary>
        /// Passes string.Empty, so SetTable performs only its first update and leaves the
        /// acknowledgement call out.
        /// </summary>
        public void ClearMessageRetry(string messageId)
        {
            this.SetTable(messageId, string.Empty);
            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_ClearMessageRetry + messageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Stores now plus Constants.MessageRetryMinutes in invariant format, which is non-blank,
        /// so SetTable also triggers RemoveAcknowledgeMessage. It logs the same
        /// UpdaterDatabase_ClearMessageRetry text that ClearMessageRetry uses.
        /// </summary>
        public void SetMessageRetry(string messageId)
        {
            this.SetTable(messageId, DateTime.Now.AddMinutes(Constants.MessageRetryMinutes).ToString(CultureInfo.InvariantCulture));
            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_ClearMessageRetry + messageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Writes a fixed value to the row for messageId in one Update. It first makes the usual
        /// single LoadDatabase attempt when _simpleSqlite is null, and warns and returns if that
        /// attempt leaves it null.
        /// </summary>
        public void AcknowledgeMessage(string messageId)
        {
            if (_simpleSqlite is null)
            {
                LoadDatabase(false);
                if (_simpleSqlite is null)
                {
                    _logger.Log(PhoneHomeSystemService.UpdaterDatabase_LogMessageCount, LoggingLevel.Warning);
                    return;
                }
            }

            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_AcknowledgeMessage)
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_AcknowledgeMessage, PhoneHomeSystemService.UpdaterDatabase_CommandParameters }
                },
                WhereClause = new()
                {
                    string.Format(PhoneHomeSystemService.UpdaterDatabase_AcknowledgeMessage, PhoneHomeSystemService.UpdaterDatabase_AcknowledgeMessage, messageId)
                }
            };
            ExecuteSql(cmd.CommandType, cmd.GetCommandText());

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_AcknowledgeMessage + messageId + PhoneHomeSystemService.UpdaterDatabase_CommandParameters, LoggingLevel.Debug);
        }

        /// <summary>
        /// Mirrors AcknowledgeMessage, with its own fixed value and a WhereClause on messageId.
        /// SetTable calls it whenever it writes a non-blank value.
        /// </summary>
        public void RemoveAcknowledgeMessage(string messageId)
        {

            if (_simpleSqlite is null)
            {
                LoadDatabase(false);
                if (_simpleSqlite is null)
                {
                    _logger.Log(PhoneHomeSystemService.IntegerZero, LoggingLevel.Warning);
                    return;
                }
            }

            var cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_RemoveAcknowledgeMessage)
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_RemoveAcknowledgeMessage, PhoneHomeSystemService.UpdaterDatabase_CommandParameters }
                },
                WhereClause = new()
                {
                    string.Format(PhoneHomeSystemService.UpdaterDatabase_RemoveAcknowledgeMessage, PhoneHomeSystemService.UpdaterDatabase_RemoveAcknowledgeMessage, messageId)
                }
            };
            ExecuteSql(cmd.CommandType, cmd.GetCommandText());

            _logger.Log(PhoneHomeSystemService.UpdaterDatabase_RemoveAcknowledgeMessage + messageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Returns null rather than an empty list when _simpleSqlite is null, and unlike the
        /// message methods it does not try LoadDatabase first. Callers must therefore handle both
        /// null and an empty list.
        /// </summary>
        public List<ModelInstalledApplication> GetInstalledApplications()
        {
            List<ModelInstalledApplication> returnValue = null;
            string lastPhoneHome = null;
            string initVector = null;

            if (_simpleSqlite is not null)
            {
                returnValue = new List<ModelInstalledApplication>();

                var cmd = new ModelSqlCommand(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications)
                {
                    CommandType = SqlCommandType.Select,
                    CommandParameters = new()
                    {
                        { PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications, string.Empty },
                        { PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications, string.Empty }
                    }
                };

                this.ExecuteSql(cmd.CommandType, cmd.GetCommandText());

                // Each row becomes one ModelInstalledApplication. Both transaction dates are null
                // for blank text and are otherwise parsed with the invariant culture, matching how
                // the insert and update write them. ManualPhoneHome is true for any non-zero
                // stored integer.
                while (_simpleSqlite.Fetch())
                {
                    // The phone-home time string is copied into a local before the initializer
                    // runs, so its blank test and its parse read the same text.
                    lastPhoneHome = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications);

                    // Id1 to Id4 are decrypted with DecryptStringAes256. The single initVector
                    // variable is null before the first row and is passed by ref to all four calls
                    // on every row, so each call receives whatever the previous call left in it.
                    returnValue.Add(new ModelInstalledApplication
                    {
                        RowId = _simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        WhatsPhoningHome = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        Id1 = _encryptionUtilities.DecryptStringAes256(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications), PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications, ref initVector),
                        Id2 = _encryptionUtilities.DecryptStringAes256(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications), PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications, ref initVector),
                        Id3 = _encryptionUtilities.DecryptStringAes256(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications), PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications, ref initVector),
                        Id4 = _encryptionUtilities.DecryptStringAes256(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications), PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications, ref initVector),
                        Version = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        OsVersion = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        SecureTranCount = _simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        LastSecureTranDts = !string.IsNullOrWhiteSpace(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications)) ? Convert.ToDateTime(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications), CultureInfo.InvariantCulture) : null,
                        OiTranCount = _simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        LastOiTranDts = !string.IsNullOrWhiteSpace(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications)) ? Convert.ToDateTime(_simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications), CultureInfo.InvariantCulture) : null,
                        InstallType = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        Email = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        XWebConvConstraints = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        Guid = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        DotNetFrameworks = _simpleSqlite.GetString(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications),
                        LastPhoneHome = !string.IsNullOrWhiteSpace(lastPhoneHome) ? Convert.ToDateTime(lastPhoneHome, CultureInfo.InvariantCulture) : null,
                        ManualPhoneHome = Convert.ToBoolean(_simpleSqlite.GetInt32(PhoneHomeSystemService.UpdaterDatabase_GetInstalledApplications))
                    }) ;
                }
                // Closes the select only on the branch that ran it. When _simpleSqlite is null, no
                // statement was executed and there is nothing to close.
                _simpleSqlite.CloseCommand();
            }
            return returnValue;
        }

        /// <summary>
        /// Inserts a full application row. This is the only place WhatsPhoningHome and the
        /// encrypted Id1 to Id4 are written, because the update leaves them out.
        /// </summary>
        public void InsertInstalledApplication(ModelInstalledApplication application)
        {
            string initVector;
            // Each EncryptStringAes256 call overwrites initVector, and the value is not stored;
            // only the returned ciphertext strings go into the parameters. Absent dates become
            // string.Empty, which GetInstalledApplications reads back as null, and ManualPhoneHome
            // becomes "1" or "0".
            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication)
            {
                CommandType = SqlCommandType.Insert,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, application.WhatsPhoningHome },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, _encryptionUtilities.EncryptStringAes256(application.Id1, PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, out initVector) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,_encryptionUtilities.EncryptStringAes256(application.Id2, PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, out initVector) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,_encryptionUtilities.EncryptStringAes256(application.Id3, PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, out initVector) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,_encryptionUtilities.EncryptStringAes256(application.Id4, PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, out initVector) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, application.Version },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication, application.OsVersion },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.SecureTranCount.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.LastSecureTranDts?.ToString(CultureInfo.InvariantCulture) ?? string.Empty },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.OiTranCount.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.LastOiTranDts?.ToString(CultureInfo.InvariantCulture) ?? string.Empty },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.InstallType },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.Email },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.XWebConvConstraints },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.Guid },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,application.DotNetFrameworks },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,DateTime.Now.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_InsertInstalledApplication,Convert.ToInt32(application.ManualPhoneHome).ToString(CultureInfo.InvariantCulture) }
                }
            };
            ExecuteSql(cmd.CommandType, cmd.GetCommandText());
        }
        /// <summary>
        /// Updates the row selected by application.RowId, so the model should come from
        /// GetInstalledApplications. It rewrites the same fields as the insert except
        /// WhatsPhoningHome and the Ids, and stamps the current time in invariant format.
        /// </summary>
        public void UpdateInstalledApplication(ModelInstalledApplication application)
        {
            ModelSqlCommand cmd = new(PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication)
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new()
                {
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication, application.Version },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.OsVersion },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.SecureTranCount.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.LastSecureTranDts?.ToString(CultureInfo.InvariantCulture) ?? string.Empty },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.OiTranCount.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.LastOiTranDts?.ToString(CultureInfo.InvariantCulture) ?? string.Empty },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.InstallType },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.Email },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.XWebConvConstraints },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.Guid },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,application.DotNetFrameworks },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,DateTime.Now.ToString(CultureInfo.InvariantCulture) },
                    { PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication,Convert.ToInt32(application.ManualPhoneHome).ToString(CultureInfo.InvariantCulture) }
                },
                WhereClause = new()
                {
                    string.Format(PhoneHomeSystemService.UpdaterDatabase_UpdateInstalledApplication, application.RowId)
                }
            };
            ExecuteSql(cmd.CommandType, cmd.GetCommandText());
        }
    }
}
