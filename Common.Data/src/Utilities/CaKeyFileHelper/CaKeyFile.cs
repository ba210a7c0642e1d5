/*
 * Keeps EMV CA public key rows, named settings and version markers in a local SQLite file, and
 * routes user-scope settings to the user settings store instead. The constructor creates the
 * schema whenever no DbVersion can be read. Access goes through the Sql property, which reopens
 * the connection on demand; each method closes it when done, so every call starts on a fresh
 * connection. SaveCaKeyCsvData replaces the whole key table and then records its version, and
 * ReadFromDb returns the keys grouped by RID and then PK index. Settings feed the scheduling code,
 * which stores load times, prompt times and postpone counts here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Common.Utilities.Utilities;

namespace Common.Data.Utilities.CaKeyFileHelper
{
    internal class CaKeyFile : IDisposable, ICaKeyFile
    {
        #region Db Stuff

        private SimpleSqlite _sql;

        /// <summary>
        /// Creates a new SimpleSqlite on the same file whenever the current one is missing or
        /// closed. Because almost every method calls Close after its query, the next access usually
        /// opens a new connection.
        /// </summary>
        private SimpleSqlite Sql
        {
            get
            {
                if (_sql == null || !_sql.IsOpen())
                {
                    _sql = new SimpleSqlite(GetDbFileName());
                }

                return _sql;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, so O'Neil becomes
        /// O''Neil. A null passes through as null, and string concatenation then turns it into an
        /// empty literal ''.
        /// </summary>
        private static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        // Read in the Ca key file from the database as a dictionary.  The first
        // key is the RID, the second one is the PK Index value.
        public Dictionary<string, Dictionary<string, CaKey>> ReadFromDb(out string fileVersion)
        {
            // The outer key is the RID and the inner key is the PK index. Rows arrive sorted by
            // rid and then pkindex.
            var readFromDb = new Dictionary<string, Dictionary<string, CaKey>>();

            Sql.PrepareAndExecute("select rid, pkindex, expirydate, modulus, exponent, hash from cakey order by rid, pkindex");
            while (Sql.Fetch())
            {
                var currentRid = Sql.GetString(0);

                if (!readFromDb.ContainsKey(currentRid))
                {
                    readFromDb.Add(currentRid,new Dictionary<string, CaKey>());
                }

                var currentPkIndex = Sql.GetString(1);

                // The placeholder lets the next statement assign through the indexer. If the table
                // holds two rows with the same RID and PK index, the later row overwrites the
                // earlier one.
                if (!readFromDb[currentRid].ContainsKey(currentPkIndex))
                {
                    readFromDb[currentRid].Add(currentPkIndex, null);
                }

                readFromDb[currentRid][currentPkIndex] = new CaKey
                {
                    ExpirationDate = Sql.GetString(2),
                    Modulus = Sql.GetString(3),
                    Exponent = Sql.GetString(4),
                    Hash = Sql.GetString(5),
                };
            }
            Sql.Close();

            // Read after Close, so GetCurrentCaKeyFileVersion opens its own connection through
            // Sql.
            fileVersion = GetCurrentCaKeyFileVersion();

            return readFromDb;
        }

        public CaKeyFile()
        {
            // A version of 0 means the XLSetup query threw, for example on a new file with no
            // tables, or that it returned no row. In either case the tables and the setup row are
            // created.
            if (GetCurrentDbVersion() == 0)
            {
                InitDbToVersion1();
            }
        }

        public string GetCurrentCaKeyFileVersion()
        {
            try
            {
                // Wrapped in try because XLSetup may not exist yet. A failure closes the
                // connection and reports no version.
                Sql.PrepareAndExecute("select CaKeyVersion from XLSetup");
            }
            catch
            {
                Sql.Close();
                return null;
            }

            if (Sql.Fetch())
            {
                var caKeyVersion = Sql.GetString(0);
                Sql.Close();
                return caKeyVersion;
            }

            Sql.Close();
            return null;
        }

        public bool UpdateDeviceVersionToCurrent()
        {
            // Copies the stored CaKeyVersion into the "CaKeyFileVersionOnDevice" setting. A null
            // version reaches the database as an empty string.
            return SaveSetting("CaKeyFileVersionOnDevice", GetCurrentCaKeyFileVersion());
        }

        private bool SaveCaKeyFileVersion(string version)
        {
            try
            {
                // The bool returned by ExecuteWithCatch is ignored, so false comes back only when
                // the call throws. The finally block closes the connection on both paths.
                Sql.ExecuteWithCatch("update XLSetup set CaKeyVersion = '" + EscapeSql(version) + "'");
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Sql.Close();
            }

            return true;
        }

        public bool SaveCaKeyCsvData(string version, string fileContents)
        {
            // Splits the text into rows on CR/LF and each row into fields on commas. Each element
            // of csvFields is one row's field list.
            var csvFields = Common.Utilities.Utilities.StringUtilities.Split(fileContents, ",".ToCharArray(), "\r\n".ToCharArray(), '\x0000', true, true);
            // At least two rows and a non-empty version are needed. Otherwise the existing keys
            // are left untouched and false is returned.
            if (csvFields.Count > 1 && !string.IsNullOrEmpty(version))
            {
                // Every existing key is deleted before the new rows go in, so the table is
                // replaced as a whole rather than merged.
                Sql.ExecuteWithCatch("delete from CAKey");

                foreach (var oneRow in csvFields)
                {
                    // Only rows with exactly six fields, matching the six columns, are inserted;
                    // shorter or longer rows are skipped.
                    if (oneRow.Count == 6)
                    {
                        Sql.ExecuteWithCatch("Insert into CAKey(RID, PKIndex, ExpiryDate, Modulus, Exponent, Hash) values ('" + EscapeSql(oneRow[0]) + "','" + EscapeSql(oneRow[1]) + "','" + EscapeSql(oneRow[2]) + "','" + EscapeSql(oneRow[3]) + "','" + EscapeSql(oneRow[4]) + "','" + EscapeSql(oneRow[5]) + "')");
                    }
                }
                Sql.Close();

                // The version is written only after the rows are inserted, and its outcome becomes
                // the method's result.
                return SaveCaKeyFileVersion(version);
            }
            return false;
        }

        private void InitDbToVersion1()
        {
            // Creates the three tables. The delete followed by an insert leaves XLSetup with
            // exactly one row, DbVersion 1 and CaKeyVersion 'Unknown', which GetCurrentDbVersion
            // and GetCurrentCaKeyFileVersion then read.
            Sql.ExecuteWithCatch("CREATE TABLE CAKey(RID TEXT, PKIndex TEXT, ExpiryDate TEXT, Modulus TEXT, Exponent TEXT, Hash TEXT)");
            Sql.ExecuteWithCatch("create table Settings(Name varchar(50), Value varchar(50))");
            Sql.ExecuteWithCatch("create table XLSetup(DbVersion integer, CaKeyVersion TEXT)");
            Sql.ExecuteWithCatch("delete from XLSetup");
            Sql.ExecuteWithCatch("insert into XLSetup(DbVersion, CaKeyVersion) values(1, 'Unknown')");
            Sql.Close();
        }

        private int GetCurrentDbVersion()
        {
            try
            {
                Sql.PrepareAndExecute("select DbVersion from XLSetup");
            }
            catch
            {
                Sql.Close();
                return 0;
            }

            if (Sql.Fetch())
            {
                // Reads the first row only; XLSetup is expected to hold a single row.
                var dbVersion = Sql.GetInt32(0);
                Sql.Close();
                return dbVersion;
            }
            Sql.Close();
            return 0;
        }
        #endregion

        #region Update Device Stuff
        protected void SetCaKeyFileDeviceUpdateDate()
        {
            // Stores the current time as a tick count written with the invariant culture, so it
            // reads back the same under any locale.
            SaveSetting("CAKeyFileDeviceUpdateDate", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        public bool CaKeyFileDeviceUpdateRequired()
        {
            // Always reports that no update is needed.
            return false;
        }
        #endregion

        #region Settings

        public string LoadSetting(string settingName)
        {
            // We are moving this setting from the database to the registry
            if (XpressLinkSettings.IsUserScopeSetting(settingName))
            {
                var lastSetting = Common.Utilities.Settings.SettingsAccess.Settings.Read(RegUserSettingsFolder + settingName, Common.Utilities.Settings.SettingScope.User);
                if (XpressLinkSettings.UserSettingNeedsEncryption(settingName))
                {
                    using (var encryptionUtilities = new Common.Utilities.Utilities.EncryptionUtilities())
                    {
                        lastSetting = encryptionUtilities.BasicXorDecrypt(lastSetting, null);
                    }
                }
                return lastSetting;
            }
            Sql.PrepareAndExecute("Select Value from Settings where Name = '" + EscapeSql(settingName) + "'");
            if (Sql.Fetch())
            {
                var lastPromptSetting = Sql.GetString(0);
                Sql.Close();
                return lastPromptSetting;
            }
            Sql.Close();
            return null;
        }

        public bool SaveSetting(string settingName, string value)
        {
            // We are moving this setting from the database to the registry
            if (XpressLinkSettings.IsUserScopeSetting(settingName))
            {
                var save = value;
                if (XpressLinkSettings.UserSettingNeedsEncryption(settingName))
                {
                    using (var encryptionUtilities = new Common.Utilities.Utilities.EncryptionUtilities())
                    {
                        save = encryptionUtilities.BasicXorEncrypt(value, null);
                    }
                }
                return Common.Utilities.Settings.SettingsAccess.Settings.Write(RegUserSettingsFolder + settingName, save, Common.Utilities.Settings.SettingScope.User, "string");
            }
            // Whether a row already exists is decided by LoadSetting returning non-null, which
            // chooses between update and insert. LoadSetting closes the connection, so the
            // following statement reopens it.
            if (LoadSetting(settingName) != null)
            {
                var result = Sql.ExecuteWithCatch("Update Settings set Value = '" + EscapeSql(value) + "' where Name = '" + EscapeSql(settingName) + "'");
                Sql.Close();
                return result;
            }

            {
                var result = Sql.ExecuteWithCatch("Insert into Settings(Name, Value) values ('" + EscapeSql(settingName) + "', '" + EscapeSql(value) + "')");
                Sql.Close();
                return result;
            }
        }

        public static string GetDbFileName()
        {
            // The file is named CAKeyFile.xdb and sits in an XpressLink2 folder under the common
            // application folder.
            return Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "CAKeyFile.xdb");
        }

        public void Dispose()
        {
            // Closes the connection only if one was ever opened; later use of Sql would reopen it.
            if (_sql != null)
            {
                _sql.Close();
            }
        }

        // returns true if the form needs loaded
        public static bool GenericPromptFormLoad()
        {
            // Returns true only when the user chooses Yes in the message box; any other result
            // gives false.
            return (CrossPlatformDialogResults.Yes ==
                    CrossPlatformUtilities.Utility.GenerateMessageBox(
                        "A new EMV security file must be loaded into the EMV PIN Pad device.  The load process will take 1 to 2 minutes to complete.\n\nSelect 'Yes' to load the security file now.\nSelect 'No' to postpone",
                        "EMV Security", CrossPlatformMessageBoxIcon.Question, CrossPlatformMessageBoxButtons.YesNo));
        }
        #endregion

        /// <summary>
        /// Prefix for the names of user-scope settings, which the settings store reads and writes
        /// under this path.
        /// </summary>
        private const string RegUserSettingsFolder = @"Software\TelriLin\XpressLink2\";

        /// <summary>
        /// Holds the four remaining text columns of one CAKey row; RID and PK index live in the
        /// dictionary keys of ReadFromDb.
        /// </summary>
        internal class CaKey
        {
            public string ExpirationDate;
            public string Modulus;
            public string Exponent;
            public string Hash;
        }

    }
}
