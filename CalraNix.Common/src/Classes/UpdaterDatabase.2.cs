/*
 * Stores the updater's settings, instance-type map, notification messages and
 * installed-application records in a local database file, which is created from an embedded
 * resource when it is missing or when a rebuild is asked for. Each operation describes its
 * statement as a ModelSqlCommand, renders it with GetCommandText and passes the text to
 * ExecuteSql, the one place where SQL reaches the shared ISimpleSqlite connection held in cx. A
 * select is left open, so the calling method steps through rows with Fetch and the typed getters
 * and then calls CloseCommand; every other statement is committed and closed inside ExecuteSql.
 * LoadDatabase has to run before the readers and writers, and the message methods try it
 * themselves when cx is null. The retry methods store either the current time plus
 * Constants.MessageRetryMinutes or an empty string, and GetMessagesToSend filters rows by
 * comparing a stored time with now.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common.Data.Utilities;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Utilities;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces.Classes;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;
using CalraNix.Common.Utilities;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// Implements IUpdaterDatabase over one ISimpleSqlite connection. The instance keeps state
    /// between calls because a select run through ExecuteSql stays open on cx until the caller
    /// closes it. Each reading method therefore finishes its Fetch loop and calls CloseCommand
    /// before another statement is issued.
    /// </summary>
    internal class UpdaterDatabase : IUpdaterDatabase
    {
        /// <summary>
        /// Used only by the installed-application methods, to encrypt the four Id values before
        /// insert and to decrypt them after a select.
        /// </summary>
        private readonly EncryptionUtilities encryption = new EncryptionUtilities();
        /// <summary>
        /// Connection wrapper resolved from the container in the constructor. Every query and
        /// command in this class runs through it, and the message methods treat a null value as not
        /// yet loaded.
        /// </summary>
        private ISimpleSqlite cx;
        private ILogger logger;
        /// <summary>
        /// File-system abstraction, used only by LoadDatabase to test for the database file and to
        /// write it.
        /// </summary>
        private IFile systemIo;

        /// <summary>
        /// Resolves the logger (named after this type), the SQLite wrapper and the file abstraction
        /// from the container. Nothing is opened here, so LoadDatabase must be called before
        /// settings, instance types or applications are read or written.
        /// </summary>
        public UpdaterDatabase()
        {
            logger = Container.Get<ILogger>(typeof(UpdaterDatabase).ToString());
            cx = Container.Get<ISimpleSqlite>();
            systemIo = Container.Get<IFile>();
        }

        public void LoadDatabase(bool recreateDatabase = false)
        {
            // With recreateDatabase true, the bundled Resources.CalraNixSettings bytes are written
            // even when a file already exists. Any settings, messages and applications held at
            // that location are then replaced by the resource's contents.
            if (!systemIo.Exists(Constants.SettingsDatabaseLocation) || recreateDatabase)
                systemIo.WriteAllBytes(Constants.SettingsDatabaseLocation, Resources.CalraNixSettings);

            // Open runs after the file step, so a file is present at the location when the
            // connection opens it. The debug line is written only once Open has returned.
            cx.Open(Constants.SettingsDatabaseLocation);

            logger.Log("Inside LoadDatabase() method", LoggingLevel.Debug);
        }

        /// <summary>
        /// Reads settings rows into a string-keyed dictionary whose values are the stored strings,
        /// typed as object. SaveSettings writes them back by calling ToString on each value.
        /// </summary>
        public Dictionary<string, object> LoadSettings()
        {
            var appSettings = new Dictionary<string, object>();
            logger.Log("Inside LoadSettings() method", LoggingLevel.Debug);

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), "" }
                }
            };

            // A select goes through ExecuteSql without a transaction and stays open on cx. That is
            // why this method fetches the rows and then calls CloseCommand itself.
            ExecuteSql(SqlCommandType.Select, sql.GetCommandText());

            // Dictionary.Add throws ArgumentException when a key is added twice, so each fetched
            // row must produce a key not already present. An empty result yields an empty
            // dictionary.
            while (cx.Fetch())
                appSettings.Add(typeof(Constants).ToString(), cx.GetString(typeof(Constants).ToString()));

            // Closes the select that ExecuteSql left open. Every reading method in this class ends
            // its Fetch loop this way before returning.
            cx.CloseCommand();
            logger.Log("LoadSettings() method completed", LoggingLevel.Debug);
            return appSettings;
        }

        /// <summary>
        /// Builds a map from a text value to an integer value, both read from each fetched row.
        /// </summary>
        public Dictionary<string, int> LoadInstanceTypes()
        {
            var instanceTypes = new Dictionary<string, int>();
            logger.Log("Inside LoadInstanceTypes() method", LoggingLevel.Debug);

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), "" }
                }
            };

            ExecuteSql(SqlCommandType.Select, sql.GetCommandText());

            // A text value that appears in two rows makes Dictionary.Add throw ArgumentException,
            // so the stored names must be unique.
            while (cx.Fetch())
                instanceTypes.Add(cx.GetString(typeof(Constants).ToString()), cx.GetInt32(typeof(Constants).ToString()));

            cx.CloseCommand();
            logger.Log("LoadInstanceTypes() method completed", LoggingLevel.Debug);
            return instanceTypes;
        }

        /// <summary>
        /// Converts every setting to a string and writes them all in a single Update whose
        /// parameter names are the dictionary keys. No WhereClause is set on this command.
        /// </summary>
        public void SaveSettings(Dictionary<string, object> settings)
        {
            var settingsToSave = new Dictionary<string, string>();

            logger.Log("Inside SaveSettings() method", LoggingLevel.Debug);

            // kvp.Value.ToString() uses each value's own formatting, so a double or a DateTime is
            // formatted in the current culture. A null value throws NullReferenceException before
            // any SQL runs.
            foreach (var kvp in settings)
            {
                settingsToSave.Add(kvp.Key, kvp.Value.ToString());
            }

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = settingsToSave
            };

            // This is not a select, so ExecuteSql wraps it in Begin/Commit and closes the command
            // itself; the caller has nothing to close.
            ExecuteSql(SqlCommandType.Update, sql.GetCommandText());

            logger.Log("SaveSettings() method complete", LoggingLevel.Debug);
        }

        /// <summary>
        /// Replaces the stored instance types by running one Delete command and then one Insert per
        /// dictionary entry. An empty dictionary results in only the delete being executed.
        /// </summary>
        public void SaveInstanceTypes(Dictionary<string, int> instanceTypes)
        {
            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Delete
            };

            logger.Log("Deleting previous instance types", LoggingLevel.Debug);
            // Each ExecuteSql call commits on its own, so the delete is already committed before
            // the first insert runs.
            ExecuteSql(SqlCommandType.Delete, sql.GetCommandText());

            // A fresh parameter dictionary and a fresh command are built for every entry. The int
            // value goes through int.ToString(), so 3 is written as "3".
            foreach (var kvp in instanceTypes)
            {
                var instanceTypeParameter = new Dictionary<string, string>();
                instanceTypeParameter.Add(typeof(Constants).ToString(), kvp.Key.ToString());
                instanceTypeParameter.Add(typeof(Constants).ToString(), kvp.Value.ToString());

                sql = new ModelSqlCommand(typeof(Constants).ToString())
                {
                    CommandType = SqlCommandType.Insert,
                    CommandParameters = instanceTypeParameter
                };

                // The insert command is passed with SqlCommandType.Update. ExecuteSql only tells
                // Select apart from everything else, so any non-select value takes the same
                // Begin/Commit/CloseCommand path.
                ExecuteSql(SqlCommandType.Update, sql.GetCommandText());
            }

            logger.Log("SaveInstanceTypes() method complete", LoggingLevel.Debug);
        }

        /// <summary>
        /// Returns every message row the select yields. No WhereClause is set, so the result is not
        /// narrowed the way GetMessagesToSend's is.
        /// </summary>
        public List<ModelMessageNotification> GetAllMessages()
        {
            var allMessages = new List<ModelMessageNotification>();

            logger.Log("Inside GetAllMessages()", LoggingLevel.Debug);
            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), "" }
                }
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());

            while (cx.Fetch())
            {
                // MessageType is a direct cast of the stored integer, so a number outside the
                // enum's named values still becomes an enum value without error. Acknowledged uses
                // Convert.ToBoolean on an int: 0 gives false, and any other value, such as 1 or 2,
                // gives true.
                allMessages.Add(new ModelMessageNotification
                {
                    MessageId = cx.GetString(typeof(Constants).ToString()),
                    MessageType = (MessageType)cx.GetInt32(typeof(Constants).ToString()),
                    MessageContent = cx.GetString(typeof(Constants).ToString()),
                    Path = cx.GetString(typeof(Constants).ToString()),
                    Acknowledged = Convert.ToBoolean(cx.GetInt32(typeof(Constants).ToString()))
                });

                // Logs one line per fetched row while that row is still current, so it reads from
                // cx before the next Fetch moves on.
                logger.Log(typeof(Constants).ToString() + cx.GetString(typeof(Constants).ToString()),
                    LoggingLevel.Debug);
            }

            cx.CloseCommand();
            logger.Log("GetAllMessages complete", LoggingLevel.Debug);

            return allMessages;
        }

        /// <summary>
        /// Collects the messages that are due. A WhereClause narrows the select, and each returned
        /// row is then checked in code against the current time.
        /// </summary>
        public List<ModelMessageNotification> GetMessagesToSend()
        {
            var messagesToSend = new List<ModelMessageNotification>();

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), "" }
                },
                WhereClause = new List<string>
                {
                    string.Format(typeof(Constants).ToString(), typeof(Constants).ToString())
                }
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());

            while (cx.Fetch())
            {
                // Rows whose time field is empty or whitespace are skipped. This check comes
                // first, so Convert.ToDateTime is never given a blank string.
                if (string.IsNullOrWhiteSpace(cx.GetString(typeof(Constants).ToString())))
                    continue;

                // The stored string is parsed with the invariant culture, matching the invariant
                // text that LogMessage and SetMessageRetry write. A row is kept only once now has
                // reached the stored time; for example, a value 15 minutes ahead is skipped until
                // those 15 minutes pass. Text that does not parse throws FormatException and ends
                // the method.
                if (DateTime.Now < Convert.ToDateTime(cx.GetString(typeof(Constants).ToString()), CultureInfo.InvariantCulture))
                    continue;

                // Acknowledged is not set on these notifications, so it keeps the model's default
                // value.
                messagesToSend.Add(new ModelMessageNotification
                {
                    MessageId = cx.GetString(typeof(Constants).ToString()),
                    MessageType = (MessageType)cx.GetInt32(typeof(Constants).ToString()),
                    MessageContent = cx.GetString(typeof(Constants).ToString()),
                    Path = cx.GetString(typeof(Constants).ToString())
                });

                logger.Log(typeof(Constants).ToString() + cx.GetString(typeof(Constants).ToString()),
                    LoggingLevel.Debug);
            }

            cx.CloseCommand();

            return messagesToSend;
        }

        /// <summary>
        /// Records a notification. A count for message.MessageId is read first. If that count is
        /// above zero, the existing row gets a new time of now plus Constants.MessageRetryMinutes
        /// and the method returns; otherwise a new row is inserted.
        /// </summary>
        public void LogMessage(ModelMessageNotification message)
        {
            // Attempts to open the database when no connection object is present. The second null
            // check below stops the method before any SQL if cx is still null afterwards.
            if (cx == null)
                LoadDatabase();

            int messageCount;

            if (cx == null)
            {
                logger.Log(typeof(Constants).ToString(), LoggingLevel.Debug);
                return;
            }

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), "" }
                },
                WhereClause = new List<string>
                {
                    string.Format(typeof(Constants).ToString(), typeof(Constants).ToString(),
                        message.MessageId)
                }
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());

            // When the count query returns no row, control skips past this block to the insert
            // below.
            if (cx.Fetch())
            {
                messageCount = cx.GetInt32(typeof(Constants).ToString());
                // The count select is closed before any further statement is issued, because the
                // update or insert that follows runs through ExecuteSql on the same connection.
                cx.CloseCommand();
                logger.Log(messageCount + typeof(Constants).ToString() + message.MessageId,
                    LoggingLevel.Debug);

                // Any count above zero, such as 1 or 5, takes the update path instead of the
                // insert.
                if (messageCount > 0)
                {
                    // The new time is written with
                    // DateTime.ToString(CultureInfo.InvariantCulture), so GetMessagesToSend can
                    // parse it back whatever the machine's culture. With a retry interval of 30
                    // minutes, for example, a call at 10:00 stores 10:30.
                    var sqlSuppressed = new ModelSqlCommand(typeof(Constants).ToString())
                    {
                        CommandType = SqlCommandType.Update,
                        CommandParameters = new Dictionary<string, string>
                        {
                            {
                                typeof(Constants).ToString(),
                                DateTime.Now.AddMinutes(Constants.MessageRetryMinutes).ToString(CultureInfo.InvariantCulture)
                            },
                            { typeof(Constants).ToString(), typeof(Constants).ToString() }
                        },
                        WhereClause = new List<string>
                        {
                            string.Format(typeof(Constants).ToString(), typeof(Constants).ToString(),
                                message.MessageId)
                        }
                    };

                    // Returning here skips the insert below, so an existing message is rescheduled
                    // rather than added a second time.
                    ExecuteSql(sqlSuppressed.CommandType, sqlSuppressed.GetCommandText());
                    return;
                }
            }

            // If we got here then the message still hasn't been suppressed.  We still want to save it to resend later.
            var instanceTypeParameter = new Dictionary<string, string>
            {
                { typeof(Constants).ToString(), message.MessageId },
                { typeof(Constants).ToString(), ((int)message.MessageType).ToString(CultureInfo.InvariantCulture) },
                { typeof(Constants).ToString(), message.MessageProduct },
                { typeof(Constants).ToString(), message.MessageContent },
                { typeof(Constants).ToString(), message.Path },
                {
                    typeof(Constants).ToString(),
                    DateTime.Now.ToString(CultureInfo.InvariantCulture)
                },
                { typeof(Constants).ToString(), "" },
                { typeof(Constants).ToString(), typeof(Constants).ToString() },
                {
                    typeof(Constants).ToString(), message.MaximumPostponeCount.ToString()
                },
                { typeof(Constants).ToString(), typeof(Constants).ToString() }
            };

            // The insert parameters carry the id, the type as an invariant integer string, the
            // product, content and path, the current time in invariant format, an empty string,
            // the postpone count and two fixed values.
            var sqlInsert = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Insert,
                CommandParameters = instanceTypeParameter
            };

            // Committed and closed inside ExecuteSql, so no CloseCommand is needed here.
            ExecuteSql(sqlInsert.CommandType, sqlInsert.GetCommandText());

            logger.Log(typeof(Constants).ToString() + message.MessageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Shared by ClearMessageRetry and SetMessageRetry. Writes value into one field of the row
        /// whose id matches messageId, and when value is not blank it also calls
        /// RemoveAcknowledgeMessage for that id.
        /// </summary>
        private void UpdateMessage(string messageId, string value)
        {
            if (cx == null)
                LoadDatabase();

            // LoadDatabase does not assign cx, so if cx was null before, it is still null here; in
            // that case an error is logged and nothing is written.
            if (cx == null)
            {
                logger.Log(typeof(Constants).ToString(), LoggingLevel.Error);
                return;
            }

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), value }
                },
                WhereClause = new List<string>
                {
                    string.Format(typeof(Constants).ToString(), typeof(Constants).ToString(), messageId)
                }
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());

            logger.Log(typeof(Constants).ToString(), LoggingLevel.Debug);

            // An empty or whitespace value, as ClearMessageRetry passes, skips this step. A
            // non-blank value, such as a new retry time, triggers RemoveAcknowledgeMessage, which
            // issues a second committed Update on the same row.
            if (!string.IsNullOrWhiteSpace(value))
            {
                RemoveAcknowledgeMessage(messageId);
                logger.Log(typeof(Constants).ToString(), LoggingLevel.Debug);
            }
        }

        /// <summary>
        /// Passes an empty string, so UpdateMessage runs only its first update and does not call
        /// RemoveAcknowledgeMessage.
        /// </summary>
        public void ClearMessageRetry(string messageId)
        {
            UpdateMessage(messageId, "");

            logger.Log(typeof(Constants).ToString() + messageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Passes now plus Constants.MessageRetryMinutes in invariant format. Because that text is
        /// non-blank, UpdateMessage also runs RemoveAcknowledgeMessage for the id.
        /// </summary>
        public void SetMessageRetry(string messageId)
        {
            UpdateMessage(messageId,
                DateTime.Now.AddMinutes(Constants.MessageRetryMinutes)
                    .ToString(CultureInfo.InvariantCulture));

            logger.Log(typeof(Constants).ToString() + messageId, LoggingLevel.Debug);
        }

        /// <summary>
        /// Writes a fixed value into the row matching messageId through one committed Update. Like
        /// the other message methods, it tries LoadDatabase first when cx is null, and if cx stays
        /// null it logs an error instead of writing.
        /// </summary>
        public void AcknowledgeMessage(string messageId)
        {
            if (cx == null)
                LoadDatabase();

            if (cx == null)
            {
                logger.Log(typeof(Constants).ToString(), LoggingLevel.Error);
                return;
            }

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), typeof(Constants).ToString() }
                },
                WhereClause = new List<string>
                {
                    string.Format(typeof(Constants).ToString(), typeof(Constants).ToString(), messageId)
                }
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());

            logger.Log(typeof(Constants).ToString() + messageId + typeof(Constants).ToString(),
                LoggingLevel.Debug);
        }

        /// <summary>
        /// Has the same structure and null guard as AcknowledgeMessage but writes its own fixed
        /// value to the row for messageId. UpdateMessage calls it whenever it writes a non-blank
        /// value.
        /// </summary>
        public void RemoveAcknowledgeMessage(string messageId)
        {
            if (cx == null)
                LoadDatabase();

            if (cx == null)
            {
                logger.Log(typeof(Constants).ToString(), LoggingLevel.Error);
                return;
            }

            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Update,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), typeof(Constants).ToString() }
                },
                WhereClause = new List<string>
                {
                    string.Format(typeof(Constants).ToString(), typeof(Constants).ToString(), messageId)
                }
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());

            logger.Log(typeof(Constants).ToString() + messageId, LoggingLevel.Debug);
        }

        #region Installed Applications

        /// <summary>
        /// Reads every stored application record into a list, which is empty when the select
        /// returns no rows.
        /// </summary>
        public List<ModelInstalledApplication> GetInstalledApplications()
        {
            string lastPhoneHome;
            var installedApplications = new List<ModelInstalledApplication>();

            logger.Log("Inside GetInstalledApplications() method", LoggingLevel.Debug);
            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Select,
                CommandParameters = new Dictionary<string, string>
                {
                    { typeof(Constants).ToString(), "" },
                    { typeof(Constants).ToString(), "" }
                }
            };

            ExecuteSql(SqlCommandType.Select, sql.GetCommandText());

            while (cx.Fetch())
            {
                // The phone-home time string is copied into a local before the object initializer
                // runs, so the blank check and the parse below both use the same text.
                lastPhoneHome = cx.GetString(typeof(Constants).ToString());

                // Id1 to Id4 are decrypted with the same key argument that
                // InsertInstalledApplication encrypts with. LastSecureTranDts and LastOiTranDts
                // are null for blank text and are otherwise parsed in the current culture,
                // matching the Nullable<DateTime>.ToString() used on insert. LastPhoneHome is
                // parsed with the invariant culture instead.
                installedApplications.Add(new ModelInstalledApplication
                {
                    RowId = cx.GetInt32(typeof(Constants).ToString()),
                    WhatsPhoningHome = cx.GetString(typeof(Constants).ToString()),
                    Id1 = encryption.DecryptStringAes256(cx.GetString(typeof(Constants).ToString()), typeof(Constants).ToString(), out _),
                    Id2 = encryption.DecryptStringAes256(cx.GetString(typeof(Constants).ToString()), typeof(Constants).ToString(), out _),
                    Id3 = encryption.DecryptStringAes256(cx.GetString(typeof(Constants).ToString()), typeof(Constants).ToString(), out _),
                    Id4 = encryption.DecryptStringAes256(cx.GetString(typeof(Constants).ToString()), typeof(Constants).ToString(), out _),
                    Version = cx.GetString(typeof(Constants).ToString()),
                    OsVersion = cx.GetString(typeof(Constants).ToString()),
                    SecureTranCount = cx.GetInt32(typeof(Constants).ToString()),
                    LastSecureTranDts = !string.IsNullOrWhiteSpace(cx.GetString(typeof(Constants).ToString()))
                        ? Convert.ToDateTime(cx.GetString(typeof(Constants).ToString()))
                        : new DateTime?(),
                    OiTranCount = cx.GetInt32(typeof(Constants).ToString()),
                    LastOiTranDts = !string.IsNullOrWhiteSpace(cx.GetString(typeof(Constants).ToString()))
                        ? Convert.ToDateTime(cx.GetString(typeof(Constants).ToString()))
                        : new DateTime?(),
                    InstallType = cx.GetString(typeof(Constants).ToString()),
                    Email = cx.GetString(typeof(Constants).ToString()),
                    XWebConvConstraints = cx.GetString(typeof(Constants).ToString()),
                    Guid = cx.GetString(typeof(Constants).ToString()),
                    DotNetFrameworks = cx.GetString(typeof(Constants).ToString()),
                    LastPhoneHome = !string.IsNullOrWhiteSpace(lastPhoneHome)
                        ? Convert.ToDateTime(lastPhoneHome, CultureInfo.InvariantCulture)
                        : new DateTime?(),
                    ManualPhoneHome = Convert.ToBoolean(cx.GetInt32(typeof(Constants).ToString()))
                });
            }

            // Closes the select once the last row has been read.
            cx.CloseCommand();
            logger.Log("GetInstalledApplications method completed", LoggingLevel.Debug);
            return installedApplications;
        }

        /// <summary>
        /// Inserts a new application row. WhatsPhoningHome and the four encrypted Ids are written
        /// only here, because UpdateInstalledApplication leaves them out.
        /// </summary>
        public void InsertInstalledApplication(ModelInstalledApplication application)
        {
            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Insert
            };

            // Nullable dates go through Nullable<DateTime>.ToString(), which gives an empty string
            // when there is no value; GetInstalledApplications turns that blank back into null.
            // ManualPhoneHome is stored as 1 or 0 through Convert.ToInt32 and read back with
            // Convert.ToBoolean.
            var sqlCommandParameters = new Dictionary<string, string>
            {
                { typeof(Constants).ToString(), application.WhatsPhoningHome },
                {
                    typeof(Constants).ToString(),
                    encryption.EncryptStringAes256(application.Id1, typeof(Constants).ToString(), out _)
                },
                {
                    typeof(Constants).ToString(),
                    encryption.EncryptStringAes256(application.Id2, typeof(Constants).ToString(), out _)
                },
                {
                    typeof(Constants).ToString(),
                    encryption.EncryptStringAes256(application.Id3, typeof(Constants).ToString(), out _)
                },
                {
                    typeof(Constants).ToString(),
                    encryption.EncryptStringAes256(application.Id4, typeof(Constants).ToString(), out _)
                },
                { typeof(Constants).ToString(), application.Version },
                { typeof(Constants).ToString(), application.OsVersion },
                {
                    typeof(Constants).ToString(), application.SecureTranCount.ToString(CultureInfo.InvariantCulture)
                },
                { typeof(Constants).ToString(), application.LastSecureTranDts.ToString() },
                {
                    typeof(Constants).ToString(), application.OiTranCount.ToString(CultureInfo.InvariantCulture)
                },
                { typeof(Constants).ToString(), application.LastOiTranDts.ToString() },
                { typeof(Constants).ToString(), application.InstallType },
                { typeof(Constants).ToString(), application.Email },
                { typeof(Constants).ToString(), application.XWebConvConstraints },
                { typeof(Constants).ToString(), application.Guid },
                { typeof(Constants).ToString(), application.DotNetFrameworks },
                {
                    typeof(Constants).ToString(), DateTime.Now.ToString(CultureInfo.InvariantCulture)
                },
                {
                    typeof(Constants).ToString(),
                    Convert.ToInt32(application.ManualPhoneHome).ToString(CultureInfo.InvariantCulture)
                }
            };

            sql.CommandParameters = sqlCommandParameters;

            ExecuteSql(sql.CommandType, sql.GetCommandText());
        }

        /// <summary>
        /// Updates the row whose id is application.RowId, so RowId must come from a record read by
        /// GetInstalledApplications.
        /// </summary>
        public void UpdateInstalledApplication(ModelInstalledApplication application)
        {
            var sql = new ModelSqlCommand(typeof(Constants).ToString())
            {
                CommandType = SqlCommandType.Update
            };

            // Uses the same conversions as the insert plus a current-time stamp. WhatsPhoningHome
            // and Id1 to Id4 are absent, so those fields keep the values they were inserted with.
            var sqlCommandParameters = new Dictionary<string, string>
            {
                { typeof(Constants).ToString(), application.Version },
                { typeof(Constants).ToString(), application.OsVersion },
                {
                    typeof(Constants).ToString(), application.SecureTranCount.ToString(CultureInfo.InvariantCulture)
                },
                { typeof(Constants).ToString(), application.LastSecureTranDts.ToString() },
                {
                    typeof(Constants).ToString(), application.OiTranCount.ToString(CultureInfo.InvariantCulture)
                },
                { typeof(Constants).ToString(), application.LastOiTranDts.ToString() },
                { typeof(Constants).ToString(), application.InstallType },
                { typeof(Constants).ToString(), application.Email },
                { typeof(Constants).ToString(), application.XWebConvConstraints },
                { typeof(Constants).ToString(), application.Guid },
                { typeof(Constants).ToString(), application.DotNetFrameworks },
                {
                    typeof(Constants).ToString(), DateTime.Now.ToString(CultureInfo.InvariantCulture)
                },
                {
                    typeof(Constants).ToString(),
                    Convert.ToInt32(application.ManualPhoneHome).ToString(CultureInfo.InvariantCulture)
                }
            };

            sql.CommandParameters = sqlCommandParameters;

            // The WhereClause is formatted with the row id, so exactly one RowId value is placed
            // in the filter.
            sql.WhereClause = new List<string>
            {
                string.Format(typeof(Constants).ToString(), application.RowId)
            };

            ExecuteSql(sql.CommandType, sql.GetCommandText());
        }

        #endregion

        /// <summary>
        /// The single entry point for SQL text in this class. It first polls cx.IsOpen every 250 ms
        /// and continues only once IsOpen returns false, blocking the calling thread while it
        /// waits.
        /// </summary>
        public void ExecuteSql(SqlCommandType commandType, string sqlText)
        {
            while (cx.IsOpen())
                System.Threading.Thread.Sleep(250);

            // Selects run outside a transaction and are left open for the caller to Fetch and then
            // CloseCommand. Every other command type is wrapped in Begin/Commit and closed here,
            // so writing methods need no cleanup of their own.
            if (commandType == SqlCommandType.Select)
                cx.ExecuteWithCatch(sqlText);
            else
            {
                // Begin comes before the statement and Commit after it. CloseCommand runs last, so
                // the command is released only after the commit.
                cx.Begin();
                cx.ExecuteWithCatch(sqlText);
                cx.Commit();
                cx.CloseCommand();
            }
        }
    }
}
