/*
 * Exposes an Entity Framework-style context over instance types, phone-home data and update info,
 * with entry lookup, state setting, saving and disposal.
 */
namespace Common.PhoneHomeService.BusinessLogic.Interfaces.Entity
{
    using Common.PhoneHomeService.BusinessLogic.Models;

    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public interface IDatabaseContext
    {
        DbSet<ModelInstanceType> InstanceTypes { get; set; }

        DbSet<ModelPhoneHomeData> PhoneHomeData { get; set; }

        DbSet<ModelUpdateInfo> UpdateInfo { get; set; }

        DbEntityEntry Entry(object entity);

        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;

        /// <summary>
        /// In Entity Framework, the returned count is the number of state entries written.
        /// </summary>
        int SaveChanges();

        void SetEntryState(object entry, EntityState state);

        void Dispose();
    }
}
