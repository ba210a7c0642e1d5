/*
 * Binds the phone-home data entity to the tblPhoneHomeData table, adding no members of its own.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Common.PhoneHomeService.DataLayer;

namespace Common.PhoneHomeService.BusinessLogic.Models
{
    [Table("tblPhoneHomeData")]
    public class ModelPhoneHomeData : PhoneHomeDataEntity
    {
    }
}
