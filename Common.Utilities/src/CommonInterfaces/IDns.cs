namespace Common.Utilities.CommonInterfaces
{
  using System;
  using System.Net;
  using System.Threading.Tasks;

  /// <summary>
  /// The System.Net.Dns API as instance members, so name resolution can be replaced in tests.
  /// Resolve, GetHostByName, GetHostByAddress and their Begin/End pairs are obsolete in Dns and
  /// are here only to match it.
  /// </summary>
  internal interface IDns
  {
    IPAddress[] GetHostAddresses(string hostNameOrAddress);
    Task<IPAddress[]> GetHostAddressesAsync(string hostNameOrAddress);
    IAsyncResult BeginGetHostAddresses(string hostNameOrAddress, AsyncCallback requestCallback, object state);
    IPAddress[] EndGetHostAddresses(IAsyncResult asyncResult);

    IPHostEntry GetHostEntry(string hostNameOrAddress);
    IPHostEntry GetHostEntry(IPAddress address);
    Task<IPHostEntry> GetHostEntryAsync(string hostNameOrAddress);
    Task<IPHostEntry> GetHostEntryAsync(IPAddress address);
    IAsyncResult BeginGetHostEntry(string hostNameOrAddress, AsyncCallback requestCallback, object stateObject);
    IAsyncResult BeginGetHostEntry(IPAddress address, AsyncCallback requestCallback, object stateObject);
    IPHostEntry EndGetHostEntry(IAsyncResult asyncResult);

    string GetHostName();

    IPHostEntry GetHostByName(string hostName);
    IAsyncResult BeginGetHostByName(string hostName, AsyncCallback requestCallback, object stateObject);
    IPHostEntry EndGetHostByName(IAsyncResult asyncResult);
    IPHostEntry GetHostByAddress(string address);
    IPHostEntry GetHostByAddress(IPAddress address);
    IPHostEntry Resolve(string hostName);
    IAsyncResult BeginResolve(string hostName, AsyncCallback requestCallback, object stateObject);
    IPHostEntry EndResolve(IAsyncResult asyncResult);
  }
}
