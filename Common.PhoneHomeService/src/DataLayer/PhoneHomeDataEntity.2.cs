/*
 * Row shape for one instance's latest phone-home: its identifiers, version, client address and raw
 * JSON request, plus timestamps.
 */
using System;

namespace Common.PhoneHomeService.DataLayer
{
    public class PhoneHomeDataEntity
    {
        public int Id { get; set; }
        public int InstanceTypeId { get; set; }
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string Id4 { get; set; }
        public string InstanceVersion { get; set; }
        public string ClientIp { get; set; }
        public string InstanceId { get; set; }
        public string RawData { get; set; }
        public DateTime LastPhonedHome { get; set; }
        /// <summary>
        /// The entity-to-model converter sets Updated only when a stored row's version changes, and
        /// sets NewRequest only when its raw JSON changes.
        /// </summary>
        public DateTime? Updated { get; set; }
        public DateTime? NewRequest { get; set; }
        public DateTime FirstPhoneHome { get; set; }
    }
}
