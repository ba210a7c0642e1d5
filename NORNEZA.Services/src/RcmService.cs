/*
 * Implements the RCM web operations by handing them to an IRcmCoreProcessor that is built over a
 * TransactionSessionManager and an XpressLink2Processor. Initialize first tries a phone-home
 * report and then chooses JSON or XML output from the request content type before passing the
 * parameters to the core. Update and Status go straight to the core. One instance serves
 * concurrent calls, and _certificateSerialNumber may be filled in lazily by HandlePhoneHome during
 * any call.
 */
using System;
using NORNEZA.Services.Implementations;
using NORNEZA.Services.Interfaces;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.ServiceModel.Web;
using CalraNix.Common.Classes;
using System.Security.Cryptography.X509Certificates;
using Common.Utilities.Security.Data;
using Common.Utilities.TransactionSessions;
using Common.Utilities.Utilities;

namespace Norneza.Services
{
    /// <summary>
    /// Multiple concurrency on a single instance means several requests can run these methods at
    /// the same time against the same fields.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    internal class RcmService : IRcmService
    {
        private readonly IServiceUtilities _serviceUtilities;
        private readonly ICertificateUtilities _certificateUtilities;
        private readonly IRcmCoreProcessor _rcmCore;
        private readonly int _port;
        /// <summary>
        /// The field is not readonly because HandlePhoneHome stores a serial number it finds in the
        /// machine store.
        /// </summary>
        private string _certificateSerialNumber;
        public RcmService()
        {
            // The port is passed to the TransactionSessionManager, which uses it to build the RCM
            // port parameter of each session.
            _port = 21113;
            _serviceUtilities = new ServiceUtilities();
            _certificateUtilities = new CertificateUtilities();
            _rcmCore = new RcmCoreProcessor(new TransactionSessionManager(new XpressLink2Processor(), _port), new JsonUtilities());
        }

        public RcmService(string certificateSerialNumber, int port)
        {
            _port = port;
            _certificateSerialNumber = certificateSerialNumber;
            _serviceUtilities = new ServiceUtilities();
            _certificateUtilities = new CertificateUtilities();
            _rcmCore = new RcmCoreProcessor(new TransactionSessionManager(new XpressLink2Processor(), _port), new JsonUtilities());
        }

        /// <summary>
        /// The port is used only to build the session manager, and an injected core replaces that,
        /// so _port stays 0 with this constructor.
        /// </summary>
        public RcmService(
            string certificateSerialNumber,
            ICertificateUtilities certificateUtilities,
            IServiceUtilities serviceUtilities,
            IJsonUtilities jsonUtilities,
            IRcmCoreProcessor rcmCore
            )
        {
            _rcmCore = rcmCore;
            _certificateSerialNumber = certificateSerialNumber;
            _certificateUtilities = certificateUtilities;
            _serviceUtilities = serviceUtilities;
        }

        #region IRcmService

        public TransactionResponse Initialize(string xl2Parameters)
        {
            // Null or blank parameters return null before any phone-home attempt is made.
            if (string.IsNullOrWhiteSpace(xl2Parameters))
                return null;

            // HandlePhoneHome swallows every exception, so a failed report never stops the
            // transaction.
            HandlePhoneHome(xl2Parameters);

            var returnType = RcmReturnType.Json;
            // The content type must match exactly after upper-casing. "application/xml" selects
            // XML, while "application/xml; charset=utf-8" falls through to JSON.
            if (WebOperationContext.Current != null && WebOperationContext.Current.IncomingRequest.ContentType != null && WebOperationContext.Current.IncomingRequest.ContentType.ToUpper() == "APPLICATION/XML")
            {
                returnType = RcmReturnType.Xml;
                // Set through reflection: Mono's OutgoingWebResponseContext has no Format, and naming it
                // would keep this method from compiling there; under Mono the reply stays JSON.
                typeof(OutgoingWebResponseContext).GetProperty("Format")?.SetValue(WebOperationContext.Current.OutgoingResponse, (WebMessageFormat?)WebMessageFormat.Xml);
            }

            return _rcmCore.Initialize(xl2Parameters, returnType);
        }

        public TransactionResponse Update(string updateParameters)
        {
            return _rcmCore.Update(updateParameters);
        }

        public TransactionSessionStatus Status(string sessionId)
        {
            return _rcmCore.Status(sessionId);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends the version, then the certificate serial only if that certificate is found. Does
        /// nothing when the CalraNix service is not running or either credential is blank.
        /// </summary>
        internal void HandlePhoneHome(string requestData)
        {

            try
            {
                // When the CalraNix service is not running, no report of any kind is sent.
                if (!_serviceUtilities.IsServiceRunning("CalraNix"))
                    return;

                string driverId;
                string accountId;
                EdgeExpressUtilities.ParseRequestForEgwCredentials(requestData, out driverId, out accountId);

                if (string.IsNullOrWhiteSpace(driverId) || string.IsNullOrWhiteSpace(accountId))
                    return;

                var phoneHomeHandler = new PhoneHomeHandler();
                // The version is reported before the certificate checks, so it is sent even when
                // no certificate is found.
                phoneHomeHandler.SendPhoneHomeRequest("RCM", driverId, accountId, "", "", GetRcmVersion());

                if (string.IsNullOrWhiteSpace(_certificateSerialNumber))
                {
                    // With no serial number supplied, the LocalMachine store (name My by default)
                    // is searched by subject name. Exactly one match is required: zero or two
                    // matches end the method without a certificate report. A serial number that is
                    // found is cached in the field, so later calls skip this search.
                    var store = new X509Store(StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadOnly);
                    var foundCertificates = store.Certificates.Find(X509FindType.FindBySubjectName, "local.device-host.example", false);

                    if (foundCertificates.Count != 1)
                        return;
                    var serialNumb = foundCertificates[0].SerialNumber;
                    _certificateSerialNumber = serialNumb;
                    store.Close();
                }

                // Whether it was supplied or found above, the serial number must still resolve to
                // a certificate through the certificate utilities before it is reported.
                if (_certificateUtilities.GetCertificate(StoreName.My, X509FindType.FindBySerialNumber, _certificateSerialNumber) == null)
                    return;

                phoneHomeHandler.SendPhoneHomeRequest("RCMCertificate", driverId, accountId, "", "", _certificateSerialNumber);
            }
            catch (Exception)
            {
            }
        }

        private string GetRcmVersion()
        {
            var assm = System.Reflection.Assembly.GetAssembly(typeof(RcmService));
            var assmName = assm.GetName();
            return assmName.Version.ToString();
        }

        #endregion

    }
}
