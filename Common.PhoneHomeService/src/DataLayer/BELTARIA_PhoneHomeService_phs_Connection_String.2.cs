/*
 * Entity Framework context that reads its connection string from the named configuration entry and
 * exposes the three data-layer entity sets.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Common.PhoneHomeService.DataLayer
{
    public class BELTARIA_PhoneHomeService_phs_Connection_String : DbContext
    {
        public BELTARIA_PhoneHomeService_phs_Connection_String()
            : base("name=BELTARIA_PhoneHomeService_phs_Connection_String")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here blocks Code First model building, so the connection string must carry
            // the model metadata.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<InstanceTypeEntity> InstanceTypeEntities { get; set; }
        public virtual DbSet<PhoneHomeDataEntity> PhoneHomeDataEntities { get; set; }
        public virtual DbSet<UpdateInfoEntity> UpdateInfoEntities { get; set; }
    }
}
