/*
 * Declares a mapping that copies a request instance's data into a given phone-home data entity and
 * returns the result.
 */
namespace Common.PhoneHomeService.BusinessLogic.Interfaces.Entity
{
    using Common.PhoneHomeService.BusinessLogic.Models;
    using Common.PhoneHomeService.Interfaces.Models.Request.Base;

    public interface IEntityToModelConverters
    {
        // Instance
        
        ModelPhoneHomeData ConvertModelInstanceToPhdEntity(IInstance instance, ModelPhoneHomeData phoneHomeData);
    }
}
