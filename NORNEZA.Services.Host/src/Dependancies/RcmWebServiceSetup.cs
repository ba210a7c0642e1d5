/*
 * Prepares the machine to host the RCM web service over SSL. A certificate is written from
 * embedded resource bytes and installed, host name entries are updated through IHttpUtilities, and
 * a port range is bound to a certificate with a namespace reservation. All URL, address, port and
 * certificate values come from IRcmSettings. The installed certificate is kept in a field that the
 * certificate and reservation steps share. HandleRcmServiceSetup runs the steps in that order and
 * returns before the others if the certificate step fails.
 */
using System;
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using System.Security.Cryptography.X509Certificates;
using NORNEZA.Services.Host.Properties;

namespace NORNEZA.Services.Host.Dependancies
{
    internal class RcmWebServiceSetup : IRcmWebServiceSetup
    {
        #region Member Variables
        private readonly ICertificateUtilities _certificateUtilities;
        private readonly IRcmSettings _rcmSettings;
        private readonly IFile _file;
        private readonly ISslUtilities _sslUtilities;
        private readonly IHttpUtilities _httpUtilities;
        /// <summary>
        /// Filled through InstallCertificate's out parameter; it stays null until a certificate
        /// step has run in this instance, which HandleNameSpaceReservation checks.
        /// </summary>
        private X509Certificate2 _certificate;
        /// <summary>
        /// Current certificates live in the personal store; the root store and the issuer lookup
        /// are used only to remove the earlier certificate.
        /// </summary>
        private const StoreName NewRcmCertStoreName = StoreName.My;
        private const StoreName OldRcmCertStoreName = StoreName.Root;
        private const string RcmCertPassword = "";
        private const X509FindType OldCertFindType = X509FindType.FindByIssuerName;
        private const X509FindType NewCertFindType = X509FindType.FindBySerialNumber;
        #endregion

        #region Constructors
        /// <summary>
        /// Default wiring with the concrete Windows settings and utility classes; the other
        /// constructor takes them as parameters for substitution.
        /// </summary>
        public RcmWebServiceSetup() : this(new WindowsRcmSettings(), new SslUtilities(), new HttpUtilities(), new CertificateUtilities(), new FileImp()) { }

        public RcmWebServiceSetup(IRcmSettings rcmSettings, ISslUtilities sslUtilities, IHttpUtilities httpUtilities, ICertificateUtilities certificateUtilities, IFile file)
        {
            _rcmSettings = rcmSettings;
            _sslUtilities = sslUtilities;
            _httpUtilities = httpUtilities;
            _certificateUtilities = certificateUtilities;
            _file = file;
        }
        #endregion

        #region Implementation
        public bool HandleRcmServiceSetup()
        {
            if (!HandleCertificateGeneration())
            {
                return false;
            }
            // The result of the hosts update is not checked, so only the certificate and
            // reservation steps decide the return value.
            HandleHostsUpdate();
            return HandleNameSpaceReservation(); 
        }

        /// <summary>
        /// Returns false when no certificate path is set or when any step throws, and true once the
        /// certificate is installed.
        /// </summary>
        public bool HandleCertificateGeneration()
        {
            try
            {
                // If we do not have set a path to store the cert at we will not be able to write it.
                if (String.IsNullOrWhiteSpace(_rcmSettings.GetCertificatePath()))
                {
                    return false;
                }

                // Delete old cert that is no longer being used as of version 1.5 and higher.
                if (_certificateUtilities.CertificateExists(OldRcmCertStoreName, OldCertFindType,
                    _rcmSettings.GetCertificateIssuer()))
                {
                    _certificateUtilities.DeleteCertificate(OldRcmCertStoreName, OldCertFindType, _rcmSettings.GetCertificateIssuer());
                }

                // Delete any existing certificates used for RCM before adding new one.
                if (_certificateUtilities.CertificateExists(NewRcmCertStoreName, X509FindType.FindBySubjectName, _rcmSettings.GetUrl()))
                {
                    _certificateUtilities.DeleteCertificate(NewRcmCertStoreName, X509FindType.FindBySubjectName, _rcmSettings.GetUrl());
                }

                // Only write the certificate if we currently do not have one at the location.
                if (!_file.Exists(_rcmSettings.GetCertificatePath()))
                {
                    _file.WriteAllBytes(_rcmSettings.GetCertificatePath(), Resources.localsystem_renvitix_com);
                }
                // Installs from the file even when it already existed, so a file left from an
                // earlier run is reused rather than overwritten.
                _certificateUtilities.InstallCertificate(NewRcmCertStoreName, _rcmSettings.GetCertificatePath(), RcmCertPassword, out _certificate);
            }
            catch (Exception)
            {
                // Any exception from the store, file or install calls is swallowed and reported
                // only as false.
                return false;
            }

            return true;
        }

        public bool HandleNameSpaceReservation()
        {
            // Covers a call made without a prior successful HandleCertificateGeneration on this
            // instance by installing the file already at the certificate path.
            if (_certificate == null)
            {
                _certificateUtilities.InstallCertificate(NewRcmCertStoreName, _rcmSettings.GetCertificatePath(), RcmCertPassword, out _certificate);
            }

            // The binding looks up the certificate in the personal store by the configured serial
            // number rather than through _certificate.
            return _sslUtilities.BindPortAndReserveNameSpace(_rcmSettings.GetPortRangeBegin(), _rcmSettings.GetPortRangeEnd(),
                        _rcmSettings.GetUrl(), _rcmSettings.GetIpAddress(), NewRcmCertStoreName, NewCertFindType,
                        _rcmSettings.GetCertificateSerialNumber());
        }

        public bool HandleHostsUpdate()
        {
            return _httpUtilities.UpdateHosts(_rcmSettings.GetIpAddress(), _rcmSettings.GetUrl());
        }
        #endregion
    }
}
