/*
 * Single setup call for hosting a web service: a certificate file with its password, a port range
 * binding, a namespace reservation, and an optional hosts-file update.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.Security.Cryptography.X509Certificates;

  internal interface IWebServiceHostingUtilities
  {
    bool ConfigureCertificatePortNamespaceBinding(int portRangeStart, int portRangeEnd, string nameSpace, string ipAddress,
      StoreName storeName, X509FindType findType, string findValue, string pathToCertificate, string passwordForCertificate, bool updateHostFile);
  }
}
