/*
 * Row shape for an update offered to an instance. It is keyed by instance type, update type and
 * the four identifiers, and holds the current and target versions, a file URL and a message.
 */
using System;

namespace Common.PhoneHomeService.DataLayer
{
    public class UpdateInfoEntity
    {
        public int Id { get; set; }
        public int InstanceTypeId { get; set; }
        public int UpdateTypeId { get; set; }
        public string Batch { get; set; }
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string Id4 { get; set; }
        public string CurrentVersion { get; set; }
        public string UpdateVersion { get; set; }
        public string FileUrl { get; set; }
        public string Message { get; set; }
        public DateTime DateEntryAdded { get; set; }
        public string InstanceId { get; set; }
    }
}
