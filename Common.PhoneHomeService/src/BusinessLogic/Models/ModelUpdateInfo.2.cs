/*
 * Maps update info rows to tblUpdateInfo; TerminalId and PhoneHomeDetailId are marked NotMapped,
 * so Entity Framework never stores them.
 */
using System.ComponentModel.DataAnnotations.Schema;

using Common.PhoneHomeService.DataLayer;

namespace Common.PhoneHomeService.BusinessLogic.Models
{
    [Table("tblUpdateInfo")]
    public class ModelUpdateInfo : UpdateInfoEntity
    {
        [NotMapped]
        public string TerminalId { get; set; }
        [NotMapped]
        public string PhoneHomeDetailId { get; set; }
    }
}
