/*
 * Binds the instance-type entity to the tblInstanceTypes table without adding members.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Common.PhoneHomeService.DataLayer;

namespace Common.PhoneHomeService.BusinessLogic.Models
{
    [Table("tblInstanceTypes")]
    public class ModelInstanceType : InstanceTypeEntity
    {
    }
}
