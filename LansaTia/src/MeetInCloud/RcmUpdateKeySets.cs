/*
 * Copies every ID/Value row from the KVP table of a downloaded settings database into the local
 * Settings.xdb under the install directory, then asks the token vault to reload its tokens.
 * UpdateKeySet opens both databases and walks the downloaded rows, writing each through WriteKvp,
 * which uses ReadKvp to choose between an update and an insert. IDs and values pass through
 * CleanParameter before they are placed into the SQL text.
 */
using System;
using System.IO;
using System.Text;
using Common.Data.Security;
using Common.Data.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;

namespace LansaTia.MeetInCloud
{
    internal class RcmUpdateKeySets : IRcmUpdateKeySets
    {
        #region Variables
        private Common.Data.Security.ITokenVault _tokenVault;
        private ILogger _logger;
        private ISimpleSqlite _packageData;
        private ISimpleSqlite _localData;
        #endregion

        #region Properties
        /// <summary>
        /// Assigns a value to the ILogger property and applies to the rest of resources that have an ILogger property.
        /// </summary>
        public ILogger Logger
        {
            // Only stores the logger; until it is set, every log call in this class is skipped by
            // the null-conditional.
            set
            {
                _logger = value;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Update the keyset
        /// </summary>
        /// <param name="sourceFileName">Downloaded xdb file</param>
        /// <returns>True if keyset is updated for either controller or rcm false otherwise</returns>

        public bool UpdateKeySet(string sourceFileName)
        {
            try
            {
                _tokenVault = Container.Get<ITokenVault>();
                _packageData = Container.Get<ISimpleSqlite>();
                _localData = Container.Get<ISimpleSqlite>();

                _packageData.Open(sourceFileName);

                _localData.Open(Path.Combine(CrossPlatformUtilities.GetEdgeExpressInstallDirectory(), "XpressLink2", "Settings.xdb"));

                _packageData.PrepareAndExecute("Select ID,Value from KVP");

                // The loop stops at the first row that fails to write and returns false; rows
                // written before it stay in the local database and the vault is not refreshed.
                while (_packageData.Fetch())
                {
                    var id = _packageData.GetString("ID");
                    var newValue = _packageData.GetString("Value");
                    if (!WriteKvp(id, newValue, _localData))
                    {
                        return false;
                    }
                }

                // Runs only after all rows are written, so the vault reloads from the complete new
                // set.
                _tokenVault.RefreshAllTokens();

                _packageData.Close();
                _localData.Close();
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(new SensitiveString("Error while updating keyset"));
                _logger?.LogException(ex);
                return false;
            }
            finally
            {
                // Logged on every exit, failure included, so it marks the end of the attempt
                // rather than success.
                _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Update Key Set Complete"));
            }
        }

        public string CleanParameter(string parameter)
        {
            if (parameter == null)
            {
                return "";
            }

            var sb = new StringBuilder();
            foreach (var x in parameter)
            {
                // Keeps only digits and uppercase A-F: "a1-B2F" becomes "1B2F", because lowercase
                // 'a' and '-' are dropped.
                if ((x >= '0' && x <= '9') || (x >= 'A' && x <= 'F'))
                {
                    sb.AppendFormat("{0}", x);
                }
            }

            return sb.ToString();
        }

        private string ReadKvp(string id, ISimpleSqlite sql)
        {
            var cID = CleanParameter(id);

            sql.PrepareAndExecute($"Select Value from KVP where ID = '{cID}'");
            // No matching row gives null; otherwise the first column of the first row is returned
            // after the command is closed.
            if (sql.Fetch() == false)
            {
                return null;
            }

            var value = sql.GetString(0);
            sql.CloseCommand();

            return value;
        }

        public bool WriteKvp(string id, string value, ISimpleSqlite sql)
        {
            var cID = CleanParameter(id);
            var cValue = CleanParameter(value);

            // The raw id is passed because ReadKvp cleans it itself, so the lookup and the write
            // use the same cleaned key; a found row is updated, otherwise a new row is inserted.
            if (ReadKvp(id, sql) != null)
            {
                var returnValue = sql.ExecuteWithCatch($"Update KVP set Value = '{cValue}' where ID = '{cID}'");
                sql.CloseCommand();
                return returnValue;
            }
            else
            {
                return sql.ExecuteWithCatch($"Insert into KVP(ID, Value) values ('{cID}', '{cValue}')");
            }
        }


        #endregion
    }
}
