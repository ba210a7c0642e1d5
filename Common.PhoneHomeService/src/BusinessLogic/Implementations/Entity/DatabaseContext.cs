/*
 * An Entity Framework 6 context that exposes instance types, phone-home records and update info as
 * DbSets. It implements IDatabaseContext by forwarding entry lookups and entity state changes to
 * DbContext's own Entry method.
 */
using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Common.PhoneHomeService.BusinessLogic.Implementations.Entity
{
    public class DatabaseContext : DbContext, IDatabaseContext
    {

        public DatabaseContext(string connectionString) : base(connectionString)
        {
            // Passing null turns off database initialization for this context type, so EF neither
            // creates nor checks the schema and the database must already exist.
            Database.SetInitializer<DatabaseContext>(null);
        }

        private DbSet<ModelInstanceType> _instanceTypes;
        private DbSet<ModelPhoneHomeData> _phoneHomeData;
        private DbSet<ModelUpdateInfo> _eolInfo;

        public DbSet<ModelInstanceType> InstanceTypes { get => _instanceTypes; set => _instanceTypes = value; }

        public DbSet<ModelPhoneHomeData> PhoneHomeData { get => _phoneHomeData; set => _phoneHomeData = value; }

        public DbSet<ModelUpdateInfo> UpdateInfo { get => _eolInfo; set => _eolInfo = value; }

        public void SetEntryState(object entry, EntityState state)
        {
            // A null entry is skipped, so no entity state is changed.
            if (entry == null) return;
            Entry(entry).State = state;
        }
        /// <summary>
        /// Explicit interface members return the same tracking entries that DbContext.Entry gives.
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
