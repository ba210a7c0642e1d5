/*
 * Instance information block for one instance kind. It adds an install type, an
 * XWebConversionConstraints string, and a count plus a nullable last time for each of two
 * transaction kinds. Version and id default to null here.
 */
using System;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;

namespace Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc
{
    public class ModelInstanceInformationTelriLinPc : IInstanceInformation
    {
        public string InstanceVersion { get; set; }
        public string InstanceId { get; set; }
        public string InstallType { get; set; }
        public string XWebConversionConstraints { get; set; }
        public int SecureTransactionCount { get; set; }
        public DateTime? LastSecureTransaction { get; set; }
        public int OiTransactionCount { get; set; }
        public DateTime? LastOiTransaction { get; set; }
    }
}
