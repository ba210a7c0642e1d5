/*
 * Plain data class for one stored record, holding numeric keys, string identifiers, version,
 * client IP, raw payload and timestamps, with no logic or validation of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;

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
        /// Updated and NewRequest are nullable and may be absent, while LastPhonedHome and
        /// FirstPhoneHome always carry a value.
        /// </summary>
        public DateTime? Updated { get; set; }
        public DateTime? NewRequest { get; set; }
        public DateTime FirstPhoneHome { get; set; }
    }
}
