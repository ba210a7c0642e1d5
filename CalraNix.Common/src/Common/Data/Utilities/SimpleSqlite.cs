/*
 * Wraps a single SQLite connection, opened by the constructor, together with at most one live
 * command and data reader. Every statement goes through PrepareAndExecute, which first disposes
 * the previous command and reader, so only the latest result set can be read. Callers step through
 * rows with Fetch and read the current row with the getters. Begin, Commit and Rollback send plain
 * SQL over the same path, and Close releases the command and then the connection.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Common.Data.Utilities
{
	public class SimpleSqlite
	{
		private SQLiteConnection _conn1;
		private SQLiteCommand _comm1;
		private SQLiteDataReader _reader1;

		/// <summary>
		/// Reports on the current result reader, not on the connection: it is false before any
		/// statement has run and after CloseCommand.
		/// </summary>
		public bool IsOpen()
		{
			return _reader1 != null && !_reader1.IsClosed;
		}

		public SimpleSqlite(string fileName)
		{
			try
			{
				_conn1 = new SQLiteConnection("Data Source=" + fileName + ";Version=3;");
				_conn1.Open();
			}
			catch (Exception ex)
			{
				// Only the message is carried into the new SQLiteException; the original exception
				// is not attached as the inner exception.
				throw new SQLiteException(ex.Message);
			}
		}

		public string GetString(string columnName)
		{
			return _reader1.GetValue(IndexOf(columnName)).ToString();
		}

		/// <summary>
		/// Reads the column as text and parses it, so any value whose text is not a whole number,
		/// such as 12.5 or an empty value, comes back as 0.
		/// </summary>
		public int GetInt32(string columnName)
		{
			int i;
			var success = Int32.TryParse(_reader1.GetValue(IndexOf(columnName)).ToString(), out i);
			if (success)
			{
				return i;
			}
			return 0;
		}

		/// <summary>
		/// The index-based getters use the reader's typed accessors instead of converting to text
		/// as the name-based ones do.
		/// </summary>
		public string GetString(int index)
		{
			return _reader1.GetString(index);
		}

		public int GetInt32(int index)
		{
			return _reader1.GetInt32(index);
		}

		/// <summary>
		/// Begin, Commit and Rollback go through PrepareAndExecute, so each one also closes any
		/// reader left open by the previous statement.
		/// </summary>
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
		/// Counts by reading every remaining row, so afterwards the reader is at its end and the
		/// counted rows can no longer be fetched.
		/// </summary>
		public int Count()
		{
			if (_reader1 == null)
				return 0;

			if (!_reader1.HasRows)
				return 0;

			var i = 0;
			while (Fetch())
			{
				i++;
			}
			return i;
		}

		public void PrepareAndExecute(string sqlText)
		{
			// Releasing the previous command and reader first means a new statement never starts
			// while an earlier reader is still held here.
			CloseCommand();
			_comm1 = new SQLiteCommand(sqlText, _conn1);
			_reader1 = _comm1.ExecuteReader();
		}

		/// <summary>
		/// Rollback uses this, so a failed ROLLBACK only shows up as
		/// false.
		/// </summary>
		public bool ExecuteWithCatch(string sqlText)
		{
			try
			{
				PrepareAndExecute(sqlText);
				return true;
			}
			catch (Exception )
			{
				return false;
			}
		}

		public bool Close()
		{
			// If the command cannot be released, the connection is left open and false is
			// returned.
			if (!CloseCommand())
				return false;

			try
			{
				if (_conn1 != null)
				{
					if (_conn1.State != ConnectionState.Closed)
						_conn1.Close();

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
			try
			{
				// Any read error, including a call before any statement has run, ends a row loop
				// as though no rows were left.
				return _reader1.Read();
			}
			catch (Exception )
			{
				return false;
			}
		}

		private int IndexOf(string columnName)
		{
			var i = _reader1.GetOrdinal(columnName);
			if (i == -1)
				throw new SQLiteException(columnName + " is not a known column.");

			return i;
		}
	}
}
