/*
 * Keeps CA key rows and a few named settings in a database file under the common application
 * folder. The constructor opens that file and, when the stored schema version reads as 0, creates
 * the CAKey, Settings and XLSetup tables and gives XLSetup a single row. SaveCaKeyCsvData replaces
 * the CAKey rows from parsed CSV text and then records the version in the XLSetup row, which
 * GetCurrentCaKeyFileVersion reads back. Settings are read and written by name through LoadSetting
 * and SaveSetting.
 */
using System;
using Common.Data.Utilities;
using System.IO;
using Common.Utilities.Utilities;
using System.Globalization;

namespace VelraLio.XpressLink2.Helper
{
	internal class XpressLinkCaKeyFile
	{
		private readonly SimpleSqlite _sql;

		public XpressLinkCaKeyFile ()
		{
			
			_sql = new SimpleSqlite(GetDbFileName());

			// A missing XLSetup table makes the version query throw, and GetCurrentDbVersion turns
			// that into 0, so a fresh file gets its tables here.
			if (GetCurrentDbVersion () == 0) { // new file
				InitDbToVersion1 ();
			}
				

		}

		public string GetCurrentCaKeyFileVersion()
		{
			try{
				_sql.PrepareAndExecute ("select CaKeyVersion from XLSetup");
			}catch{
				_sql.CloseCommand ();
				return null;
			}

			if (_sql.Fetch()) {
				var value = _sql.GetString (0);
				_sql.CloseCommand ();
				return value;
			}

			return null;
		}


		private bool SaveCaKeyFileVersion(string version)
		{
			try {
				// There is no WHERE clause, so every XLSetup row is updated; this relies on
				// InitDbToVersion1 leaving exactly one row.
				_sql.ExecuteWithCatch ("update XLSetup set CaKeyVersion = '" + Escape (version) + "'");
			} catch (Exception) {
				return false;
			}

			return true;
		}

	

		
		public bool SaveCaKeyCsvData(string version, string fileContents)
		{

			//Parse the CSV file contents
			var caKeyCsv = StringUtilities.Split (fileContents, ",".ToCharArray (), "\r\n".ToCharArray (), '\0', true, true);
			// With fewer than two parsed rows or an empty version, the method returns false before
			// anything is deleted, so the existing keys stay in place.
			if (caKeyCsv.Count > 1 && !string.IsNullOrEmpty (version)) // make sure we have the header row, and a version value
			{
				//truncate existing data
				var sql = new SimpleSqlite (GetDbFileName ());

				sql.ExecuteWithCatch ("delete from CAKey");

				foreach (var row in caKeyCsv) {
					// Only rows with exactly six fields are inserted. Other rows are skipped
					// silently, and the result of each insert is not checked.
					if (row.Count == 6) {
						sql.ExecuteWithCatch ("Insert into CAKey(RID, PKIndex, ExpiryDate, Modulus, Exponent, Hash) values ('" + Escape (row [0]) + "','" + Escape (row [1]) + "','" + Escape (row [2]) + "','" + Escape (row [3]) + "','" + Escape (row [4]) + "','" + Escape (row [5]) + "')");
					}
				}


				// The return value reflects only whether the version update succeeded.
				return SaveCaKeyFileVersion (version);
			}

			return false;
		}

		#region InitDb

		private void InitDbToVersion1()
		{
			_sql.ExecuteWithCatch ("CREATE TABLE CAKey(RID TEXT, PKIndex TEXT, ExpiryDate TEXT, Modulus TEXT, Exponent TEXT, Hash TEXT)");

			_sql.ExecuteWithCatch ("create table Settings(Name varchar(50), Value varchar(50))");

			_sql.ExecuteWithCatch ("create table XLSetup(DbVersion integer, CaKeyVersion TEXT)");
			_sql.ExecuteWithCatch ("delete from XLSetup");
			_sql.ExecuteWithCatch ("insert into XLSetup(DbVersion, CaKeyVersion) values(1, 'Unknown')");

			_sql.CloseCommand ();


		}

		private int GetCurrentDbVersion ()
		{
			try{
				_sql.PrepareAndExecute ("select DbVersion from XLSetup");
			}catch{
				_sql.CloseCommand ();
				return 0;
			}

			if (_sql.Fetch()) {
				var value = _sql.GetInt32 (0);
				_sql.CloseCommand ();
				return value;
			}

			return 0;
		}

		#endregion InitDb

		private enum LoadCAKeyFileToDevicePromptInterval
		{
			EachTransaction = 0,
			Hourly,
			Daily
		}

		protected void SetCAKeyFileDeviceUpdateDate ()
		{

			// Ticks are stored in invariant-culture text so they read back the same under any
			// locale.
			SaveSetting ("CAKeyFileDeviceUpdateDate", DateTime.Now.Ticks.ToString (CultureInfo.InvariantCulture));
		}

		public bool CAKeyFileDeviceUpdateRequired ()
		{
			


			return false;
		}


		private string LoadSetting(string settingName)
		{
			_sql.PrepareAndExecute ("Select Value from Settings where Name = '" + Escape (settingName) + "'");

			if (_sql.Fetch()) {
				var value = _sql.GetString (0);

				_sql.CloseCommand ();
				return value;
			}

			return null;
		}

		private bool SaveSetting(string settingName, string value)
		{
			// Settings has no unique key, so checking for the name first keeps one row per Name.
			if (LoadSetting (settingName) != null) {
				var result = _sql.ExecuteWithCatch ("Update Settings set Value = '" + Escape (value) + "' where Name = '" + Escape (settingName) + "'");
				_sql.CloseCommand ();
				return result;
			}

			return _sql.ExecuteWithCatch ("Insert into Settings(Name, Value) values ('" + Escape (settingName) + "', '" + Escape (value) + "')");

		}

		/// <summary>
		/// Doubles single quotes for SQL literals, so it's becomes it''s. Null stays null, and
		/// concatenating null gives an empty string, so a null value is written as ''.
		/// </summary>
		private static string Escape (string value)
		{
			return value == null ? null : value.Replace ("'", "''");
		}

		private string GetDbFileName ()
		{
			return Path.Combine (CrossPlatformUtilities.GetCommonApplicationFolder (), "XpressLink2", "CAKeyFile.xdb");
		}
	}
}
