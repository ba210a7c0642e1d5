/*
 * Maps the inherited PhoneHomeDataEntity properties to table tblPhoneHomeData without adding
 * members.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.PhoneHomeService.BusinessLogic.Models
{
    [Table("tblPhoneHomeData")]
  public class ModelPhoneHomeData : DataLayer.PhoneHomeDataEntity
    {

    }
}
