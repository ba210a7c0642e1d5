/*
 * Maps UpdateInfoEntity to table tblUpdateInfo and adds TerminalId and PhoneHomeDetailId. Both are
 * NotMapped, so they are held only in memory and have no table columns.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.PhoneHomeService.BusinessLogic.Models
{
    [Table("tblUpdateInfo")]
    public class ModelUpdateInfo : DataLayer.UpdateInfoEntity
    {
        private string _terminalId;
        private string _phoneHomeDetailId;

        [NotMapped]
        public string TerminalId { get => _terminalId; set => _terminalId = value; }
        [NotMapped]
        public string PhoneHomeDetailId { get => _phoneHomeDetailId; set => _phoneHomeDetailId = value; }
    }
}
