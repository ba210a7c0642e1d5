/*
 * Persists settings in two places: names listed by IsUserScopeSetting go to the per-user store
 * through SettingsAccess, with one of them XOR-transformed, and every other name goes to a
 * Settings table in a SQLite file that also holds PublicKeys and CanadianDebit tables. Each
 * constructor upgrades the schema to version 3 before any call is served. Queries follow the
 * SimpleSqlite pattern of execute, Fetch, read column 0, CloseCommand. Saves read first and then
 * choose an update or an insert, and the sequence getters write a starting value of 1 on demand.
 */
using Common.Utilities;

using System;

using Common.Utilities.CommonInterfaces;
using Common.Utilities.Settings;
using Common.Utilities.CommonImplementations;
using Common.Utilities.Utilities;

namespace Common.Data.Utilities
{
    /// <summary>
    /// This class provides access to XpressLink2 settings.  The data is stored in a SQLite database.
    /// </summary>
    class XpressLinkSettings
    {
        /// <summary>
        /// Shared by every method; it holds one connection and at most one command and reader at a
        /// time, and each PrepareAndExecute closes the previous one, so a query that found no row
        /// leaves its reader open only until the next call.
        /// </summary>
        private readonly SimpleSqlite _sql;
        private readonly ICommonIo _io;

        /// <summary>
        /// Prefix joined to the setting name to form the per-user key, e.g. SettingPath +
        /// "TransactionSequenceCounter".
        /// </summary>
        internal const string SettingPath = @"Software\TelriLin\XpressLink2\";

        /// <summary>
        /// The passed SimpleSqlite must already be open, since InitDbtoCurrent queries it at once.
        /// </summary>
        public XpressLinkSettings(SimpleSqlite sqlData, ICommonIo io)
        {
            _io = io;
            _sql = sqlData;
            InitDbtoCurrent();
        }

        public XpressLinkSettings()
        {
            // _io is set first because GetDir, called on the next line, uses it to build and
            // create the folder that will hold Settings.xdb.
            _io = new CommonIo();
            _sql = new SimpleSqlite(_io.Path.Combine(GetDir(), "Settings.xdb"));
            InitDbtoCurrent();
        }

        /// <summary>
        /// Names listed here are stored per user outside the database; any other name, including a
        /// misspelt one, falls through to the machine-wide Settings table.
        /// </summary>
        internal static bool IsUserScopeSetting(string settingName)
        {
            switch (settingName)
            {
                case "PreviousMaskedCard":
                case "CAKeyFileLoadRequired":
                case "CaKeyFileLoadTime":
                case "LastCaKeyFileLoadPrompt":
                case "CaKeyFileLoadPostponeCount":
                case "ForceCaKeyUpdateDuringTransaction":
                case "CaKeyFileVersionOnDevice":
                case "TransactionSequenceCounter":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Consulted only after IsUserScopeSetting returns true; only PreviousMaskedCard is passed
        /// through BasicXorEncrypt on save and BasicXorDecrypt on load.
        /// </summary>
        internal static bool UserSettingNeedsEncryption(string settingName)
        {
            switch (settingName)
            {
                case "PreviousMaskedCard":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null when a machine-scoped name has no row; SaveSetting relies on that null to
        /// choose an insert over an update.
        /// </summary>
        public string LoadSetting(string settingName)
        {
            if (IsUserScopeSetting(settingName))
            {
                string setting = SettingsAccess.Settings.Read(SettingPath + settingName, SettingScope.User);
                if (UserSettingNeedsEncryption(settingName))
                {
                    using (var enc = new Common.Utilities.Utilities.EncryptionUtilities())
                    {
                        setting = enc.BasicXorDecrypt(setting);
                    }
                }
                return setting;
            }

            //Otherwise, the setting is Machine scoped. Use the internal Db file.
            _sql.PrepareAndExecute("Select Value from Settings where Name = '" + CleanParameter(settingName) + "'");
            // Only the first matching row is read and its reader closed; with no match the reader
            // is left for the next PrepareAndExecute to close.
            if (_sql.Fetch())
            {
                string val = _sql.GetString(0);
                _sql.CloseCommand();
                return val;
            }
            return null;
        }

        /// <summary>
        /// Returns false when the SQL fails, since ExecuteWithCatch swallows the exception. A null
        /// value is stored as an empty string through CleanParameter, so SaveSetting("X", null)
        /// followed by LoadSetting("X") returns "" rather than null.
        /// </summary>
        public bool SaveSetting(string settingName, string value)
        {
            if (IsUserScopeSetting(settingName))
            {
                string setting = value;
                if (UserSettingNeedsEncryption(settingName))
                {
                    using (var enc = new Common.Utilities.Utilities.EncryptionUtilities())
                    {
                        setting = enc.BasicXorEncrypt(value);
                    }
                }
                return SettingsAccess.Settings.Write(SettingPath + settingName, setting, SettingScope.User, "string");
            }

            //Otherwise, the setting is Machine scoped. Use the internal Db file.
            if (LoadSetting(settingName) != null)
            {
                //update
                bool ret = _sql.ExecuteWithCatch("Update Settings set Value = '" + CleanParameter(value) + "' where Name = '" + CleanParameter(settingName) + "'");
                _sql.CloseCommand();
                return ret;
            }

            //This code only runs on first time creation of this setting.
            //insert
            return _sql.ExecuteWithCatch("Insert into Settings(Name, Value) values ('" + CleanParameter(settingName) + "', '" + CleanParameter(value) + "')");
        }

        /// <summary>
        /// Returns 0 when XLSetup is missing (the select throws and is caught here) or empty, which
        /// InitDbtoCurrent treats as a fresh file.
        /// </summary>
        private int GetCurrentDbVersion()
        {
            int intVersion = 0;

            try
            {
                _sql.PrepareAndExecute("select DbVersion from XLSetup");
            }

            catch
            {
                _sql.CloseCommand();
                return intVersion;
            }

            if (_sql.Fetch())
            {
                // Only the first row is read; InitDbToVersion1 deletes before inserting so the
                // table holds a single version row.
                int val = _sql.GetInt32(0);
                _sql.CloseCommand();
                intVersion = val;
            }

            return intVersion;
        }

        /// <summary>
        /// Applies each missing upgrade step in order: version 0 runs steps 1, 2 and 3, version 1
        /// runs 2 and 3, version 2 runs only 3, and version 3 or higher runs nothing. Steps go
        /// through ExecuteWithCatch, so a failing statement, such as creating a table that already
        /// exists, is skipped and the next one still runs.
        /// </summary>
        internal void InitDbtoCurrent()
        {
            int version = GetCurrentDbVersion();

            if (version == 0)
            {
                InitDbToVersion1();
                InitDbToVersion2();
                InitDbToVersion3();
            }

            else if (version == 1)
            {
                InitDbToVersion2();
                InitDbToVersion3();
            }

            else if (version == 2)
            {
                InitDbToVersion3();
            }
        }

        private void InitDbToVersion1()
        {
            _sql.ExecuteWithCatch("create table Settings(Name varchar(50), Value varchar(50))");

            // XWebTerminalId is declared without a type, which SQLite accepts as a column with no
            // declared affinity.
            _sql.ExecuteWithCatch(@"create table PublicKeys(XWebId varchar(50), XWebTerminalId,
                Modulus varchar(500))");

            _sql.ExecuteWithCatch("create table XLSetup(DbVersion integer)");
            // Clearing the table before the insert keeps exactly one version row for
            // GetCurrentDbVersion to read.
            _sql.ExecuteWithCatch("delete from XLSetup");
            _sql.ExecuteWithCatch("insert into XLSetup(DbVersion) values(1)");
            _sql.CloseCommand();
        }

        private void InitDbToVersion2()
        {
            // Version 2 adds the CanadianDebit table, which most methods below look up by TID.
            _sql.ExecuteWithCatch("create table CanadianDebit(TID varchar(50), PosSequenceNumber varchar(50), PinKey varchar(50), FieldKey varchar(50), MacKey varchar(50))");
            _sql.ExecuteWithCatch("update XLSetup set DbVersion = 2");
            _sql.CloseCommand();
        }
        private void InitDbToVersion3()
        {
            // Version 3 adds the column used by GetPosSequenceNoByXWebTerminalId and
            // UpdateCanadianDebitPosSequenceNumber; rows created earlier or through
            // CreateCandianDebitRow leave it null.
            _sql.ExecuteWithCatch("alter table CanadianDebit add column XWebTerminalId varchar(50)");
            _sql.ExecuteWithCatch("update XLSetup set DbVersion = 3");
            _sql.CloseCommand();
        }

        /// <summary>
        /// Reads, advances and stores a per-user counter and returns the new value. A missing or
        /// non-numeric stored value is treated as 1, so the first call returns 2; a stored 100000
        /// becomes 100001, which wraps to 1.
        /// </summary>
        public int GetTransactionSequenceCounter()
        {
            int val;
            if (!int.TryParse(LoadSetting("TransactionSequenceCounter"), out val))
            {
                val = 1;
            }

            val++;

            if (val > 100000)
            {
                val = 1;
            }

            SaveSetting("TransactionSequenceCounter", StringUtilities.ToInternalString(val));
            return val;
        }


        /// <summary>
        /// Returns null both when the query fails and when no row matches; a match returns the
        /// first row's Modulus.
        /// </summary>
        public string GetRsaKey(string xwebId, string xwebTerminalId)
        {
            string strCommand = "Select Modulus from PublicKeys where xwebId = '" + CleanParameter(xwebId) + "' and xwebterminalid = '" + CleanParameter(xwebTerminalId) + "'";

            if (!_sql.ExecuteWithCatch(strCommand))
            {
                return null;
            }

            if (_sql.Fetch())
            {
                string val = _sql.GetString(0);
                _sql.CloseCommand();
                return val;
            }

            return null;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string, so a null name matches rows whose column
        /// is ''.
        /// </summary>
        private string CleanParameter(string parameter)
        {
            if (parameter == null)
            {
                return "";
            }
            return parameter.Replace("'", "''");
        }

        /// <summary>
        /// Null arguments return false before the database is touched; otherwise GetRsaKey decides
        /// between updating the existing row and inserting a new one.
        /// </summary>
        public bool SaveRsaKey(string xwebId, string xwebTerminalId, string modulus)
        {
            if (xwebId == null || xwebTerminalId == null || modulus == null)
            {
                return false;
            }
            
            if (GetRsaKey(xwebId, xwebTerminalId) != null)
            {
                //update
                bool ret =  _sql.ExecuteWithCatch("Update publicKeys set modulus = '" + CleanParameter(modulus) + "' where xwebId = '" + CleanParameter(xwebId) + "' and xwebTerminalId = '" + CleanParameter(xwebTerminalId) + "'");
                _sql.CloseCommand();
                return ret;
            }

            //insert
            return  _sql.ExecuteWithCatch("Insert into publicKeys(xwebId, xwebTerminalId, modulus) values ('" + CleanParameter(xwebId) + "', '" + CleanParameter(xwebTerminalId) + "', '" + CleanParameter(modulus) + "')");
        }

        /// <summary>
        /// Returns true whenever the delete executes, including when no row matched.
        /// </summary>
        public bool ClearRsaKey(string xwebId, string xwebTerminalId)
        {
            return _sql.ExecuteWithCatch(String.Format("Delete from publicKeys where xwebId = '{0}' and xwebterminalId = '{1}'", CleanParameter(xwebId), CleanParameter(xwebTerminalId)));
        }

        /// <summary>
        /// Creates the folder under the common application folder when absent, since SQLite creates
        /// a missing database file but not its directory.
        /// </summary>
        internal string GetDir()
        {
            string dirName = _io.Path.Combine(
                new[]
                {
                    CrossPlatformUtilities.GetCommonApplicationFolder(),
                    "XpressLink2\\"
                });

            if (!_io.Directory.Exists(dirName))
            {
                _io.Directory.CreateDirectory(dirName);
            }

            return dirName;
        }


        /// <summary>
        /// Sets TID and the four key columns only, so XWebTerminalId stays null on rows created
        /// here.
        /// </summary>
        internal bool CreateCandianDebitRow(string tid, CanadianDebitValues values)
        {
            return _sql.ExecuteWithCatch("Insert into CanadianDebit(TID, PosSequenceNumber, PinKey, FieldKey, MacKey) values ('" + CleanParameter(tid) + "', '" + CleanParameter(values.PosSequenceNumber) + "', '" + CleanParameter(values.PinKey) + "', '" + CleanParameter(values.FieldKey) + "', '" + CleanParameter(values.MacKey) + "')");
        }

        /// <summary>
        /// Runs one select per column and stops at the first that finds no row, leaving that and
        /// later fields null; true means a row with this TID exists. The initial assignment gives
        /// callers an all-null holder when the first select fails.
        /// </summary>
        internal bool ReadCanadianDebitRow(string tid, out CanadianDebitValues values)
        {
            values = new CanadianDebitValues { PosSequenceNumber = null, PinKey = null, FieldKey = null, MacKey = null }; // just in case of error return

            return
                GetCandianDebitValue(CandianDebitSettings.PosSequenceNumber, tid, out values.PosSequenceNumber) &&
                GetCandianDebitValue(CandianDebitSettings.PinKey, tid, out values.PinKey) &&
                GetCandianDebitValue(CandianDebitSettings.FieldKey, tid, out values.FieldKey) &&
                GetCandianDebitValue(CandianDebitSettings.MacKey, tid, out values.MacKey);
        }

        /// <summary>
        /// Rewrites all four columns when a row with this TID exists, otherwise inserts one; null
        /// fields are written as empty strings by CleanParameter.
        /// </summary>
        internal bool UpdateCanadianDebitRow(string tid, CanadianDebitValues values)
        {
            CanadianDebitValues dataHolder;
            if (ReadCanadianDebitRow(tid, out dataHolder))
            {
                //update
                bool ret = _sql.ExecuteWithCatch("Update CanadianDebit set PosSequenceNumber = '" + CleanParameter(values.PosSequenceNumber) + "',  PinKey = '" + CleanParameter(values.PinKey) + "',  FieldKey = '" + CleanParameter(values.FieldKey) + "',  MacKey = '" + CleanParameter(values.MacKey) + "' where TID = '" + CleanParameter(tid) + "'");
                _sql.CloseCommand();
                return ret;
            }

            //insert
            return CreateCandianDebitRow(tid, values);
        }

        /// <summary>
        /// Keys on XWebTerminalId rather than TID. Both arguments must be non-null, since Replace
        /// is called on them directly. count(*) always returns one row, so Fetch and GetInt32(0)
        /// read the match count; zero leads to an insert that sets only XWebTerminalId and
        /// PosSequenceNumber, leaving TID null.
        /// </summary>
        internal bool UpdateCanadianDebitPosSequenceNumber(string xwebTerminalId, string posSequenceNumber)
        {
            xwebTerminalId = xwebTerminalId.Replace("'", "''");
            posSequenceNumber = posSequenceNumber.Replace("'", "''"); ;
            string sql;

            _sql.PrepareAndExecute("select count(*) [count] from CanadianDebit where XWebTerminalId = '" + xwebTerminalId + "'");
            _sql.Fetch();

            if (_sql.GetInt32(0) > 0)
            {
                sql = string.Format("update CanadianDebit set PosSequenceNumber = '{0}' where XWebTerminalId = '{1}'", posSequenceNumber, xwebTerminalId); 
            }
            else
            {
                sql = string.Format("insert into CanadianDebit (XWebTerminalId, PosSequenceNumber) values ('{0}', '{1}')", xwebTerminalId, posSequenceNumber);
            }
            bool ret = _sql.ExecuteWithCatch(sql);
            _sql.CloseCommand();
            return ret;
        }

        /// <summary>
        /// Deletes every row with this TID and returns true whenever the statement runs.
        /// </summary>
        internal bool DeleteCanadianDebitRow(string tid)
        {
            return _sql.ExecuteWithCatch("delete from CanadianDebit where TID = '" + CleanParameter(tid) + "'");
        }

        /// <summary>
        /// Reads the current row so the other three columns keep their values, replaces only the
        /// chosen one, and writes the row back through UpdateCanadianDebitRow. Example:
        /// SetPinKey("K", "T1") with no T1 row finds all fields null, sets PinKey to K and inserts
        /// T1 with empty PosSequenceNumber, FieldKey and MacKey.
        /// </summary>
        internal bool SetCandianDebitValue(CandianDebitSettings setting, string tid, string value)
        {
            CanadianDebitValues dataHolder;
            ReadCanadianDebitRow(tid, out  dataHolder); //may not need the current values, but we can still look and see what they are even if the sql is successful
            switch (setting)
            {
                case CandianDebitSettings.PosSequenceNumber:
                    dataHolder.PosSequenceNumber = value;
                    break;
                case CandianDebitSettings.PinKey:
                    dataHolder.PinKey = value;
                    break;
                case CandianDebitSettings.FieldKey:
                    dataHolder.FieldKey = value;
                    break;
                case CandianDebitSettings.MacKey:
                    dataHolder.MacKey = value;
                    break;
            }

            return UpdateCanadianDebitRow(tid, dataHolder);
        }

        /// <summary>
        /// The enum member's name becomes the column name, so CandianDebitSettings.PinKey selects
        /// the PinKey column. Returns false with value null when no row has this TID; otherwise the
        /// first match is returned.
        /// </summary>
        internal bool GetCandianDebitValue(CandianDebitSettings setting, string tid, out string value)
        {
            value = null;
            _sql.PrepareAndExecute("Select " + setting.ToString() + " from CanadianDebit where TID = '" + CleanParameter(tid) + "'");

            if (_sql.Fetch())
            {
                string val = _sql.GetString(0);
                _sql.CloseCommand();
                value = val;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Writes "1" and returns it when the row is missing or the stored value is blank, so the
        /// caller gets a non-blank string whether or not that save succeeds.
        /// </summary>
        public string GetPosSequenceNo(string tid)
        {
            CanadianDebitValues dataHolder;

            if (!ReadCanadianDebitRow(tid, out dataHolder))
            {
                dataHolder.PosSequenceNumber = "1";
                SavePosSequenceNo("1", tid);
            }

            if (String.IsNullOrWhiteSpace(dataHolder.PosSequenceNumber))
            {
                dataHolder.PosSequenceNumber = "1";
                SavePosSequenceNo("1", tid);
            }

            return dataHolder.PosSequenceNumber;
        }

        /// <summary>
        /// Like GetPosSequenceNo but keyed on XWebTerminalId; a missing row or blank value yields
        /// "1", which is also written back. The argument must be non-null because Replace is called
        /// on it.
        /// </summary>
        public string GetPosSequenceNoByXWebTerminalId(string xwebTerminalId)
        {
            string val =  string.Empty;

            _sql.PrepareAndExecute("Select posSequenceNumber from CanadianDebit where XWebTerminalId = '" + xwebTerminalId.Replace("'", "''") + "'");

            if (_sql.Fetch())
            {
                val = _sql.GetString(0);
                _sql.CloseCommand();

            }

            if (String.IsNullOrWhiteSpace(val))
            {
                val = "1";
                UpdateCanadianDebitPosSequenceNumber(xwebTerminalId, val);
            }

            return val;
        }
        

        /// <summary>
        /// Here and in the setters and getters below the value comes before the TID, the reverse of
        /// SetCandianDebitValue's order.
        /// </summary>
        public bool SavePosSequenceNo(string posSequenceNumber, string tid)
        {
            return SetCandianDebitValue(CandianDebitSettings.PosSequenceNumber, tid, posSequenceNumber);
        }

        public bool SetFieldKey(string fieldKey, string tid)
        {
            return SetCandianDebitValue(CandianDebitSettings.FieldKey, tid, fieldKey);
        }

        public bool SetPinKey(string pinKey, string tid)
        {
            return SetCandianDebitValue(CandianDebitSettings.PinKey, tid,pinKey);
        }

        public bool SetMacKey(string macKey, string tid)
        {
            return SetCandianDebitValue(CandianDebitSettings.MacKey, tid, macKey);
        }

        public bool GetFieldKey(out string fieldKey, string tid)
        {
            return GetCandianDebitValue(CandianDebitSettings.FieldKey, tid, out fieldKey);
        }

        public bool GetPinKey(out string pinKey, string tid)
        {
            return GetCandianDebitValue(CandianDebitSettings.PinKey, tid, out pinKey);
        }

        public bool GetMacKey(out string macKey, string tid)
        {
            return GetCandianDebitValue(CandianDebitSettings.MacKey, tid, out macKey);
        }

        /// <summary>
        /// Keeps the number within 1 to 999: a missing or empty value becomes 1, "5" becomes 6 and
        /// "999" wraps to 1. Convert.ToInt32 throws on non-numeric text.
        /// </summary>
        public void IncrementPosSequenceNo(string tid)
        {
            string posSequenceNo;
            GetCandianDebitValue(CandianDebitSettings.PosSequenceNumber, tid, out posSequenceNo);

            if (String.IsNullOrEmpty(posSequenceNo))
            {
                posSequenceNo = "1";
            }

            else
            {
                int seqNumber = Convert.ToInt32((posSequenceNo)) + 1;

                if (seqNumber > 999)
                {
                    seqNumber = 1;
                }

                posSequenceNo = Convert.ToString(seqNumber);
            }
            SavePosSequenceNo(posSequenceNo, tid);
        }

        /// <summary>
        /// Same 1 to 999 range by terminal id; because the read writes "1" for a new terminal, the
        /// first increment stores 2.
        /// </summary>
        public void IncrementPosSequenceNoByXWebTerminalId(string XWebTerminalId)
        {
            string posSequenceNo = GetPosSequenceNoByXWebTerminalId(XWebTerminalId);

            int seqNumber = Convert.ToInt32((posSequenceNo)) + 1;

            if (seqNumber > 999)
            {
                seqNumber = 1;
            }

            posSequenceNo = Convert.ToString(seqNumber);

            UpdateCanadianDebitPosSequenceNumber(XWebTerminalId, posSequenceNo);
        }


        /// <summary>
        /// Steps the number down within 1 to 999: "1" goes to 0 and wraps to 999, while a missing
        /// or blank value is set to 1 rather than decremented.
        /// </summary>
        public void DecrementPosSequenceNo(string tid)
        {
            string posSequenceNo;
            GetCandianDebitValue(CandianDebitSettings.PosSequenceNumber, tid, out posSequenceNo);

            if (String.IsNullOrWhiteSpace(posSequenceNo))
            {
                posSequenceNo = "1";
            }

            else
            {
                int seqNumber = Convert.ToInt32((posSequenceNo)) - 1;

                if (seqNumber <= 0)
                {
                    seqNumber = 999;
                }

                posSequenceNo = Convert.ToString(seqNumber);
            }

            SavePosSequenceNo(posSequenceNo, tid);
        }


    }
}
