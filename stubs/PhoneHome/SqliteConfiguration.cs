// Part of the phone home service stand-in (see Program.cs): Entity Framework 6 on SQLite through
// System.Data.SQLite.EF6, in place of the SQL Server the service's data layer was written for.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace Stubs.PhoneHome
{
    /// <summary>
    /// A context's connection string becomes a SQLite connection. The .NET Standard build of
    /// System.Data.SQLite (the one with a Linux native part) does not name its provider factory on
    /// the connection, so the resolver names it.
    /// </summary>
    internal class SqliteConfiguration : DbConfiguration
    {
        public SqliteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetDefaultConnectionFactory(new SqliteConnectionFactory());
            SetProviderFactoryResolver(new SqliteFactoryResolver());
        }

        private class SqliteConnectionFactory : IDbConnectionFactory
        {
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                return new SQLiteConnection(nameOrConnectionString);
            }
        }

        private class SqliteFactoryResolver : IDbProviderFactoryResolver
        {
            private static readonly PropertyInfo Factory = typeof(DbConnection).GetProperty("DbProviderFactory", BindingFlags.NonPublic | BindingFlags.Instance);

            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : (DbProviderFactory)Factory.GetValue(connection);
            }
        }
    }
}
