/*
 * Host-level HTTP setup: URL access rights for a user, hosts-file checks and updates, DNS
 * host-to-IP verification, URL namespace reservations, and SSL certificate bindings to an address
 * and port. The two Modify methods take an HttpServerApiConfigurationAction that chooses what is
 * done to the reservation or binding. VerifyDnsHostIpMapping returns a bool and passes back any
 * unexpected addresses and error text through its out parameters.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System;
  using System.Collections.Generic;
  using System.Security.Cryptography.X509Certificates;
  using Common.Utilities.Utilities;

  internal interface IHttpUtilities
  {
    void SetRightsToUrl(string url, string user);
    bool VerifyHostsMapping(string ip, string domain);
    bool UpdateHosts(string ipAddress, string nameSpace);
    void ModifyNamespaceReservation(Uri url, string windowsAccountName, HttpServerApiConfigurationAction configurationAction);
    void ModifySslCertificateToAddressBinding(string address, int port, byte[] sslHash, StoreName targetSslCertStoreName, HttpServerApiConfigurationAction configurationAction);
    bool VerifyDnsHostIpMapping(string hostname, string expectedDnsHostEntryIp, out IEnumerable<string> unExpectedIpAddresses, out string errorDetails);
  }
}
