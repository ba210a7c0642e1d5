/*
 * Entity Framework context over the instance type, phone-home data and update info tables, opened
 * with a connection string the caller passes in. The database initializer is set to null, so
 * Entity Framework never creates or changes a database. Besides the three sets, it exposes entity
 * state changes and Entry lookups through IDatabaseContext.
 */
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;

namespace Common.PhoneHomeService.BusinessLogic.Implementations.Entity
{
    public class DatabaseContext : DbContext, IDatabaseContext
    {
        public DatabaseContext(string connectionString)
            : base(connectionString)
        {
            // Adding 'null' here will setup entity framework NOT to create any types of databases even if one is not found
            Database.SetInitializer<DatabaseContext>(null);
        }

        public DbSet<ModelInstanceType> InstanceTypes { get; set; }
        public DbSet<ModelPhoneHomeData> PhoneHomeData { get; set; }
        public DbSet<ModelUpdateInfo> UpdateInfo { get; set; }

        public void SetEntryState(object entry, EntityState state)
        {
            // A null entry is skipped, so no state change happens for it.
            if (entry == null)
            {
                return;
            }
            Entry(entry).State = state;
        }

        /// <summary>
        /// The explicit interface members forward to DbContext.Entry, so IDatabaseContext callers
        /// get the same entries.
        /// </summary>
        DbEntityEntry IDatabaseContext.Entry(object entity)
        {
            return Entry(entity);
        }

        DbEntityEntry<TEntity> IDatabaseContext.Entry<TEntity>(TEntity entity)
        {
            return Entry(entity);
        }
    }
}
