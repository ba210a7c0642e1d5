/*
 * Maps the inherited InstanceTypeEntity properties to table tblInstanceTypes without adding
 * members.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.PhoneHomeService.BusinessLogic.Models
{
    [Table("tblInstanceTypes")]
   public class ModelInstanceType : DataLayer.InstanceTypeEntity
  {
  }
    
}
