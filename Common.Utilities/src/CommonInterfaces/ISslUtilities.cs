/*
 * Finds a certificate in a store by find type and value, binds it to one port or a port range, and
 * reserves a URL namespace for the IP address, returning a success bool.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.Security.Cryptography.X509Certificates;

  internal interface ISslUtilities
  {
    bool BindPortAndReserveNameSpace(int portRangeStart, int portRangeEnd, string nameSpace, string ipAddress, StoreName storeName,
      X509FindType findType, string findValue);
    bool BindPortAndReserveNameSpace(int portNumber, string nameSpace, string ipAddress, StoreName storeName, X509FindType findType,
      string findValue);
  }
}
