/*
 * Assembles a command string for the table named in the constructor. Callers set CommandType, fill
 * CommandParameters with column-to-value pairs and add conditions to WhereClause, then call
 * GetCommandText. That method switches on CommandType and calls one of four private builders. Each
 * builder formats one fragment per entry using a template string from SftpClientAdapter.b with a
 * per-builder index. It then drops trailing commas from the joined fragments and formats the final
 * text with the table name. When no where fragments exist, the builder uses a call that omits that
 * argument.
 */
namespace CalraNix.Common.Models.Utility
{
    using System;
    using System.Collections.Generic;

    using CalraNix.Common.Helper;

    /// <summary>
    /// Holds the table name for its lifetime; command type, parameters and conditions stay mutable
    /// so one instance can be reconfigured and rendered again.
    /// </summary>
    internal class ModelSqlCommand
    {
        #region Fields

        /// <summary>
        /// The m_tn.
        /// </summary>
        private readonly string m_tn;

        /// <summary>
        /// The m_ct.
        /// </summary>
        private SqlCommandType m_ct;

        /// <summary>
        /// The m_cp.
        /// </summary>
        private Dictionary<string, string> m_cp;

        /// <summary>
        /// The m_wc.
        /// </summary>
        private List<string> m_wc;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSqlCommand"/> class.
        /// </summary>
        /// <param name="tableName">
        /// The table name.
        /// </param>
        internal ModelSqlCommand(string tableName)
        {
            this.m_tn = tableName;
            // Both collections start empty rather than null, so the builders can enumerate them
            // even if the caller adds nothing.
            this.CommandParameters = new Dictionary<string, string>();
            this.WhereClause = new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the command type.
        /// </summary>
        public SqlCommandType CommandType
        {
            get
            {
                return this.m_ct;
            }

            set
            {
                this.m_ct = value;
            }
        }

        /// <summary>
        /// Gets or sets the command parameters.
        /// </summary>
        public Dictionary<string, string> CommandParameters
        {
            get
            {
                return this.m_cp;
            }

            // Assigning null here makes the Select, Insert and Update builders throw when they
            // enumerate the dictionary.
            set
            {
                this.m_cp = value;
            }
        }

        /// <summary>
        /// Gets or sets the where clause.
        /// </summary>
        public List<string> WhereClause
        {
            get
            {
                return this.m_wc;
            }

            // Assigning null here makes every builder throw, since all four enumerate this list.
            set
            {
                this.m_wc = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The get command text.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetCommandText()
        {
            // Each case maps one enum member to its builder; the builders read the current
            // properties at call time, not values captured earlier.
            switch (this.CommandType)
            {
                case SqlCommandType.Select:
                    return this.SqlSelect();
                case SqlCommandType.Insert:
                    return this.SqlInsert();
                case SqlCommandType.Update:
                    return this.SqlUpdate();
                case SqlCommandType.Delete:
                    return this.SqlDelete();
            }

            // Reached only when CommandType is none of the four handled members, so callers may
            // receive null.
            return null;
        }

        /// <summary>
        /// The sql select.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string SqlSelect()
        {
            string columns = "";
            string whereClause = "";
            // Only the keys are used here; dictionary values are ignored when building a Select.
            foreach (KeyValuePair<string, string> item in this.CommandParameters)
            {
                columns += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 0), item.Key);
            }

            foreach (string clause in this.WhereClause)
            {
                whereClause += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 0), clause);
            }

            // With two keys, two fragments are joined and any trailing commas are cut from the
            // end. With no keys, columns stays empty.
            columns = columns.TrimEnd(',');
            // An empty WhereClause list leaves whereClause empty, so the shorter format call
            // without a where argument is chosen.
            if (string.IsNullOrWhiteSpace(whereClause))
            {
                return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 0), columns, this.m_tn);
            }

            // Arguments fill placeholders in this order: columns, table name, joined where
            // fragments.
            return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 0), columns, this.m_tn, whereClause);
        }

        /// <summary>
        /// The sql insert.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string SqlInsert()
        {
            string columns = "";
            string row = "";
            // Keys and values are appended in the same pass, so the n-th column fragment always
            // pairs with the n-th value fragment, whatever order the dictionary yields.
            foreach (KeyValuePair<string, string> item in this.CommandParameters)
            {
                columns += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 2), item.Key);
                row += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 2), item.Value);
            }

            columns = columns.TrimEnd(',');
            row = row.TrimEnd(',');
            // Table name comes first here, then columns, then values.
            return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 2), this.m_tn, columns, row);
        }

        /// <summary>
        /// The sql update.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string SqlUpdate()
        {
            string setClause = "";
            string whereClause = "";
            foreach (KeyValuePair<string, string> item in this.CommandParameters)
            {
                // Each fragment takes both the key and the value of one entry.
                setClause += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 1), item.Key, item.Value);
            }

            foreach (string clause in this.WhereClause)
            {
                whereClause += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 1), clause);
            }

            setClause = setClause.TrimEnd(',');
            // Same rule as Select: with no conditions, the call omits the where argument.
            if (string.IsNullOrWhiteSpace(whereClause))
            {
                return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 1), this.m_tn, setClause);
            }

            return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 1), this.m_tn, setClause, whereClause);
        }

        /// <summary>
        /// The sql delete.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string SqlDelete()
        {
            // Delete uses only WhereClause; any CommandParameters entries are ignored.
            string whereClause = "";
            foreach (var clause in this.WhereClause)
            {
                whereClause += string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 3), clause);
            }

            if (string.IsNullOrWhiteSpace(whereClause))
            {
                // With an empty WhereClause list, only the table name is passed to the template.
                return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 3), this.m_tn);
            }
            else
            {
                // Conditions are concatenated without trimming, unlike the column and set
                // fragments in the other builders.
                return string.Format(CalraNix.Common.Utilities.SftpClientAdapter.b("", 3), this.m_tn, whereClause);
            }
        }

        #endregion
    }
}
