/*
 * Entity Framework 6 context exposing instance types, phone-home data and update records as sets
 * over an existing model.
 */
namespace Common.PhoneHomeService.DataLayer
{
    using System.Data.Entity;


    using System.Data.Entity.Infrastructure;


    public class BELTARIA_PhoneHomeService_phs_Connection_String : DbContext

    {

        public BELTARIA_PhoneHomeService_phs_Connection_String()
        {
        }



        protected override void OnModelCreating(DbModelBuilder modelBuilder)

        {

            // Entity Framework calls this only when building the model by Code First, which this
            // context refuses.
            throw new UnintentionalCodeFirstException();

        }



        public virtual DbSet<InstanceTypeEntity> InstanceTypeEntities { get; set; }



        public virtual DbSet<PhoneHomeDataEntity> PhoneHomeDataEntities { get; set; }



        public virtual DbSet<UpdateInfoEntity> UpdateInfoEntities { get; set; }
    }

}
