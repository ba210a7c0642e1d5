/*
 * Builds SQL command text for one table from a command type, a dictionary of column names to
 * values and a list of condition strings. A caller constructs it with the table name, fills
 * CommandParameters and WhereClause, sets CommandType and then calls GetCommandText, which hands
 * off to one builder per command type. Each builder concatenates formatted entries, strips
 * trailing commas and fills a matching template from Helpers. SELECT, UPDATE and DELETE choose
 * whether to pass conditions to the template depending on whether any condition text was produced.
 */
using System.Collections.Generic;
using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.Utility
{
    internal class ModelSqlCommand
    {
        /// <summary>
        /// Fixed at construction and passed into every template, so one instance always targets the
        /// same table.
        /// </summary>
        private readonly string _tableName;
        private SqlCommandType _commandType;
        /// <summary>
        /// Keys are column names; values are read only by INSERT and UPDATE, SELECT reads only the
        /// keys, and DELETE ignores this dictionary entirely.
        /// </summary>
        private Dictionary<string, string> _commandParams;
        private List<string> _whereClause;

        public SqlCommandType CommandType
        {
            get
            {
                return this._commandType;
            }
            set
            {
                this._commandType = value;
            }
        }
        
        /// <summary>
        /// The setter allows replacing the whole dictionary, but it must not be set to null because
        /// every builder iterates it directly.
        /// </summary>
        public Dictionary<string, string> CommandParameters
        {
            get
            {
                return this._commandParams;
            }
            set
            {
                this._commandParams = value;
            }
        }

        public List<string> WhereClause
        {
            get
            {
                return this._whereClause;
            }
            set
            {
                this._whereClause = value;
            }
        }

        /// <summary>
        /// Sets the name of the table which where this command will be executed on
        /// </summary>
        internal ModelSqlCommand(string tableName)
        {
            this._tableName = tableName;

            // Both collections start empty so a command can be built before any parameters or
            // conditions are added.
            this.CommandParameters = new Dictionary<string, string>();

            this.WhereClause = new List<string>();
        }

        /// <summary>
        /// Returns the sql command based on the were clause and parameters
        /// </summary>
        public string GetCommandText()
        {

            // Any enum value outside the four handled cases falls to the default branch and yields
            // null rather than text.
            switch (this.CommandType)
            {
                case SqlCommandType.Delete:

                    return this.Return_DELETE();

                case SqlCommandType.Insert:

                    return this.Return_INSERT();

                case SqlCommandType.Select:

                    return this.Return_SELECT();

                case SqlCommandType.Update:

                    return this.Return_UPDATE();

                default:

                    return null;
            }
        }

        private string Return_SELECT()
        {
            string queryStrColumns = string.Empty;

            string queryConditions = string.Empty;

            foreach (var key in this.CommandParameters)
            {
                queryStrColumns += string.Format(Helpers.X, key.Key);
            }

            // TrimEnd removes every trailing comma, not just one; for example "Id,Name," becomes
            // "Id,Name".
            queryStrColumns = queryStrColumns.TrimEnd(',');

            foreach (var whereItem in this.WhereClause)
            {
                queryConditions += string.Format(Helpers.Y, whereItem);
            }

            // An empty WhereClause leaves queryConditions empty, so the template is filled with
            // only the columns and the table name.
            if (!string.IsNullOrWhiteSpace(queryConditions))
            {
                return string.Format(Helpers.SELECT, queryStrColumns, this._tableName, queryConditions);
            }

            return string.Format(Helpers.SELECT, queryStrColumns, this._tableName);
        }
        /// <summary>
        /// Returns a insert command containing insert columns
        /// </summary>
        private string Return_INSERT()
        {
            string queryStrColumns = string.Empty;

            string queryStrColValues = string.Empty;

            // Columns and values are built in the same pass over the dictionary, so the nth column
            // always lines up with the nth value.
            foreach (var item in this.CommandParameters)
            {
                queryStrColumns += string.Format(Helpers.X, item.Key);
                queryStrColValues += string.Format(Helpers.X, item.Value);
            }

            queryStrColumns = queryStrColumns.TrimEnd(',');

            queryStrColValues = queryStrColValues.TrimEnd(',');

            return string.Format(Helpers.INSERT, this._tableName, queryStrColumns, queryStrColValues);
        }

        /// <summary>
        /// Returns an update command containing update columns
        /// </summary>
        private string Return_UPDATE()
        {
            string queryStrColumnsValues = string.Empty;

            string queryConditions = string.Empty;

            foreach (var item in this.CommandParameters)
            {
                // Each key and its value go into a single entry, unlike INSERT, which keeps
                // columns and values in separate lists.
                queryStrColumnsValues += string.Format(Helpers.Z, item.Key, item.Value);
            }

            queryStrColumnsValues = queryStrColumnsValues.TrimEnd(',');

            foreach (var whereItem in this.WhereClause)
            {
                queryConditions += string.Format(Helpers.Y, whereItem);
            }

            // Conditions are passed to the template only if the concatenated condition text
            // contains something other than whitespace.
            if (!string.IsNullOrWhiteSpace(queryConditions))
            {
                return string.Format(Helpers.UPDATE, this._tableName, queryStrColumnsValues, queryConditions);

            }

            return string.Format(Helpers.UPDATE, this._tableName, queryStrColumnsValues);
        }

        /// <summary>
        /// Returns a delete command for the given table
        /// </summary>
        private string Return_DELETE()
        {
            // DELETE reads only WhereClause; with no conditions, the template receives just the
            // table name.
            string queryConditions = string.Empty;

            foreach (var whereItem in this.WhereClause)
            {
                queryConditions += string.Format(Helpers.Y, whereItem);
            }

            if (!string.IsNullOrWhiteSpace(queryConditions))
            {
                return string.Format(Helpers.DELETE, this._tableName, queryConditions);

            }

            return string.Format(Helpers.DELETE, this._tableName);
        }
    }
}
