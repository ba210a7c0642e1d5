/*
 * Instance information variant that adds an install type, a conversion-constraints string and two
 * counters, each with a last-occurrence time, to the version and identifier. It can stand wherever
 * IInstanceInformation is expected, such as ModelInstance.InstanceInformation. With no
 * constructor, its strings start null rather than empty as in ModelInstanceInformation, counts
 * start at 0 and times start null.
 */
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using System;
using System.ComponentModel.DataAnnotations;

namespace Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc
{
    public class ModelInstanceInformationTelriLinPc : IInstanceInformation
    {
        private string _instanceVersion;

        private string _instanceId;

        private string _installType;

        private string _xWebConversionConstraints;

        private int _secureTransactionCount;

        /// <summary>
        /// Nullable, so the time can be absent; it stays null until set and is not updated by
        /// changes to SecureTransactionCount.
        /// </summary>
        private DateTime? _lastSecureTransaction;

        private int _otTransactionCount;

        private DateTime? _lastOtTransaction;

        public string InstanceVersion
        {
            get
            {
                return _instanceVersion;
            }
            set
            {
                _instanceVersion = value;
            }
        }

        public string InstanceId
        {
            get
            {
                return _instanceId;
            }
            set
            {
                _instanceId = value;
            }
        }

        public string InstallType
        {
            get
            {
                return _installType;
            }
            set
            {
                _installType = value;
            }
        }

        public string XWebConversionConstraints
        {
            get
            {
                return _xWebConversionConstraints;
            }
            set
            {
                _xWebConversionConstraints = value;
            }
        }

        public int SecureTransactionCount
        {
            get
            {
                return _secureTransactionCount;
            }
            set
            {
                _secureTransactionCount = value;
            }
        }

        public DateTime? LastSecureTransaction
        {
            get
            {
                return _lastSecureTransaction;
            }
            set
            {
                _lastSecureTransaction = value;
            }
        }

        /// <summary>
        /// Stored in _otTransactionCount; the Oi property names and the Ot field names refer to the
        /// same value.
        /// </summary>
        public int OiTransactionCount
        {
            get
            {
                return _otTransactionCount;
            }
            set
            {
                _otTransactionCount = value;
            }
        }

        /// <summary>
        /// Backed by _lastOtTransaction and, like LastSecureTransaction, not linked to its count,
        /// so a count of 3 with a null time is possible.
        /// </summary>
        public DateTime? LastOiTransaction
        {
            get
            {
                return _lastOtTransaction;
            }
            set
            {
                _lastOtTransaction = value;
            }
        }
    }
}
