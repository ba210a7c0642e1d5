// Part of the phone home service stand-in (see Program.cs): the service's database, a SQLite file
// made from Common.PhoneHomeService's schema (Schema/PhoneHome.sql) when it does not exist yet.
using System;
using System.Collections.Generic;
using System.IO;
using Common.PhoneHomeService.BusinessLogic.Implementations.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;

namespace Stubs.PhoneHome
{
    internal static class Database
    {
        /// <summary>One request at a time reaches the file.</summary>
        public static readonly object Lock = new object();

        public static string FileName = "PhoneHome.db";

        private static string ConnectionString => "Data Source=" + FileName;

        /// <summary>Common.PhoneHomeService's data layer on a new context over the file.</summary>
        public static PhoneHomeDatabaseMsSqlEntity Open()
        {
            if (!File.Exists(FileName))
            {
                using (var context = new DatabaseContext(ConnectionString))
                {
                    context.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "PhoneHome.sql")));
                }
            }
            return new PhoneHomeDatabaseMsSqlEntity(new DatabaseContext(ConnectionString));
        }

        /// <summary>
        /// What the service is given: instance types (kept under their own Id) and updates, which
        /// replace the entries they match (Common.PhoneHomeService's RemoveForImport, then AddUpdates).
        /// </summary>
        public static bool Import(ImportFile import)
        {
            using (var db = Open())
            {
                using (var context = new DatabaseContext(ConnectionString))
                {
                    foreach (var type in import.InstanceTypes ?? new List<ModelInstanceType>())
                    {
                        context.Database.ExecuteSqlCommand("INSERT OR REPLACE INTO tblInstanceTypes(Id, InstanceType, Description) VALUES (@p0, @p1, @p2)",
                            type.Id, type.InstanceType, type.Description);
                    }
                }
                var updates = import.Updates ?? new List<ModelUpdateInfo>();
                return db.RemoveForImport(updates) && db.AddUpdates(updates);
            }
        }
    }

    /// <summary>The file the import command reads (JSON).</summary>
    internal class ImportFile
    {
        public List<ModelInstanceType> InstanceTypes { get; set; }
        public List<ModelUpdateInfo> Updates { get; set; }
    }
}
