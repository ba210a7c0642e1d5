using System;
using System.Data.SQLite;


namespace Common.Data.Utilities
{
    class SimpleSqlite : ISimpleSqlite
    {
        private SQLiteConnection _conn1;
        private SQLiteCommand _comm1;
        private SQLiteDataReader _reader1;

        /// <summary>
        /// Returns true if a data reader is open
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return _reader1 != null && !_reader1.IsClosed ;
        }

        /// <summary>
        /// Creates an unopened instance (how the container hands it out); call Open before use.
        /// </summary>
        public SimpleSqlite()
        {
        }

        public SimpleSqlite(string fileName)
        {
            Open(fileName);
        }

        public void Open(string fileName)
        {
            try
            {
                _conn1 = new SQLiteConnection("Data Source=" + fileName + ";Version=3;");

                _conn1.Open();
            }
            catch (Exception ex)
            {
                throw new SQLiteException(ex.Message);
            }
        }

        public string GetString(string columnName)
        {
            return _reader1.GetValue(IndexOf(columnName)).ToString();
        }

        public int GetInt32(string columnName)
        {
            int val;
            if (int.TryParse(_reader1.GetValue(IndexOf(columnName)).ToString(), out val))
            {
                return val;
            }

            return 0;
        }

        public string GetString(int index)
        {
            return _reader1.GetString(index);
        }

        public int GetInt32(int index)
        {
            return _reader1.GetInt32(index);
        }

        public void Begin()
        {
            PrepareAndExecute("BEGIN");
        }

        public void Commit()
        {
            try
            {
                PrepareAndExecute("COMMIT");
            }
            catch (Exception)
            {
                // A failed COMMIT leaves the transaction open; it is rolled back so the next Begin can start.
                Rollback();
                throw;
            }
        }

        public void Rollback()
        {
            ExecuteWithCatch("ROLLBACK");
        }

        /// <summary>
        /// After PrepareAndExecute(), run this to get row count.
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            if (_reader1 == null)
            {
                return 0;
            }

            if (!_reader1.HasRows)
            {
                return 0;
            }

            var rowCount = 0;

            while (Fetch())
            {
                rowCount++;
            }

            return rowCount;
        }

        /// <summary>
        /// Use ExecuteWithCatch() if you need to catch errors and handle them without throwing an exception.
        /// Closes command and prepares/executes a new command.  Used for simple commands like Insert/Update/Delete
        /// that won't return any data.  But, it can also be used for a query followed by Fetch().
        /// </summary>
        /// <param name="sqlText"></param>
        public void PrepareAndExecute(string sqlText)
        {
            CloseCommand();
            _comm1 = new SQLiteCommand(sqlText, _conn1);
            _reader1 = _comm1.ExecuteReader();

        }


        public virtual bool ExecuteWithCatch(string sqlText)
        {
            try
            {
                PrepareAndExecute(sqlText);
                return true;
            }

            catch (Exception)
            {
                return false;
            }
        }

        public bool Close()
        {
            if (!CloseCommand())
            {
                return false;
            }

            try
            {
                if (_conn1 != null)
                {
                    if (_conn1.State != System.Data.ConnectionState.Closed)
                    {
                        _conn1.Close();
                    }
                    _conn1.Dispose();
                    _conn1 = null;
                }
                return true;
            }

            catch
            {
                return false;
            }
        }

        public bool CloseCommand()
        {
            try
            {
                if (_comm1 != null)
                {
                    if (_reader1 != null && !_reader1.IsClosed)
                    {
                        _reader1.Close();
                        _reader1.Dispose();
                        _reader1 = null;
                    }
                    _comm1.Dispose();
                    _comm1 = null;
                }
                return true;
            }

            catch
            {
                return false;
            }
        }

        public bool Fetch()
        {
            // No reader (no query ran, or ExecuteWithCatch's query failed) means no rows; a read error is thrown.
            return _reader1 != null && _reader1.Read();
        }

        private int IndexOf(string columnName)
        {
            int index = _reader1.GetOrdinal(columnName);

            if (index == -1)
            {
                throw new SQLiteException(columnName +" is not a known column.");
            }

            return index;
        }      
    }
}
