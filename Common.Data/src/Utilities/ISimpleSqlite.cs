namespace Common.Data.Utilities
{
    /// <summary>
    /// The SimpleSqlite contract handed out by the container: Open a database file, then run
    /// statements and read rows through one command and reader at a time.
    /// </summary>
    internal interface ISimpleSqlite
    {
        /// <summary>
        /// Opens the connection to the given SQLite file.
        /// </summary>
        void Open(string fileName);

        bool IsOpen();
        void PrepareAndExecute(string sqlText);
        bool ExecuteWithCatch(string sqlText);
        bool Fetch();
        string GetString(string columnName);
        string GetString(int index);
        int GetInt32(string columnName);
        int GetInt32(int index);
        void Begin();
        void Commit();
        bool CloseCommand();
        bool Close();
    }
}
