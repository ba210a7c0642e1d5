/*
 * Adapts the static System.Net.Dns class to IDns so code that resolves names or addresses can be
 * given a substitute for real lookups. Each member passes its arguments unchanged to the Dns
 * method of the same name and returns that result. There is no caching, retrying or error
 * handling, so exceptions from Dns reach the caller as thrown. The Begin methods follow the
 * Begin/End asynchronous pattern: the IAsyncResult a Begin method returns must be passed to the
 * matching End method to get the lookup result.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    internal class DnsImp:IDns
    {
        /// <summary>
        /// Pair with EndGetHostEntry to collect the IPHostEntry for this address.
        /// </summary>
        public IAsyncResult BeginGetHostEntry(IPAddress address, AsyncCallback requestCallback, object stateObject)
        {
            return Dns.BeginGetHostEntry(address,requestCallback,stateObject);
        }

        public IPHostEntry GetHostByAddress(IPAddress address)
        {
            return Dns.GetHostByAddress(address);
        }

        public IPHostEntry GetHostEntry(IPAddress address)
        {
            return Dns.GetHostEntry(address);
        }

        public Task<IPHostEntry> GetHostEntryAsync(IPAddress address)
        {
            return Dns.GetHostEntryAsync(address);
        }

        /// <summary>
        /// Pair with EndGetHostAddresses. The string may be a host name or a literal address.
        /// </summary>
        public IAsyncResult BeginGetHostAddresses(string hostNameOrAddress, AsyncCallback requestCallback, object state)
        {
            return Dns.BeginGetHostAddresses(hostNameOrAddress, requestCallback, state);
        }

        /// <summary>
        /// Pair with EndGetHostByName.
        /// </summary>
        public IAsyncResult BeginGetHostByName(string hostName, AsyncCallback requestCallback, object stateObject)
        {
            return Dns.BeginGetHostByName(hostName, requestCallback, stateObject);
        }

        public IAsyncResult BeginGetHostEntry(string hostNameOrAddress, AsyncCallback requestCallback, object stateObject)
        {
            return Dns.BeginGetHostEntry(hostNameOrAddress, requestCallback, stateObject);
        }

        /// <summary>
        /// Pair with EndResolve.
        /// </summary>
        public IAsyncResult BeginResolve(string hostName, AsyncCallback requestCallback, object stateObject)
        {
            return Dns.BeginResolve(hostName, requestCallback, stateObject);
        }

        public IPAddress[] EndGetHostAddresses(IAsyncResult asyncResult)
        {
            return Dns.EndGetHostAddresses(asyncResult);
        }

        public IPHostEntry EndGetHostByName(IAsyncResult asyncResult)
        {
            return Dns.EndGetHostByName(asyncResult);
        }

        public IPHostEntry EndGetHostEntry(IAsyncResult asyncResult)
        {
            return Dns.EndGetHostEntry(asyncResult);
        }

        public IPHostEntry EndResolve(IAsyncResult asyncResult)
        {
            return Dns.EndResolve(asyncResult);
        }

        /// <summary>
        /// Blocks the calling thread until the lookup finishes. GetHostAddressesAsync is the
        /// task-based form.
        /// </summary>
        public IPAddress[] GetHostAddresses(string hostNameOrAddress)
        {
            return Dns.GetHostAddresses(hostNameOrAddress);
        }

        public Task<IPAddress[]> GetHostAddressesAsync(string hostNameOrAddress)
        {
            return Dns.GetHostAddressesAsync(hostNameOrAddress);
        }

        public IPHostEntry GetHostByAddress(string address)
        {
            return Dns.GetHostByAddress(address);
        }

        public IPHostEntry GetHostByName(string hostName)
        {
            return Dns.GetHostByName(hostName);
        }

        /// <summary>
        /// Accepts either a host name or an address string and returns the full entry with its
        /// aliases and addresses.
        /// </summary>
        public IPHostEntry GetHostEntry(string hostNameOrAddress)
        {
            return Dns.GetHostEntry(hostNameOrAddress);
        }

        public Task<IPHostEntry> GetHostEntryAsync(string hostNameOrAddress)
        {
            return Dns.GetHostEntryAsync(hostNameOrAddress);
        }

        /// <summary>
        /// Returns the local computer's host name.
        /// </summary>
        public string GetHostName()
        {
            return Dns.GetHostName();
        }

        public IPHostEntry Resolve(string hostName)
        {
            return Dns.Resolve(hostName);
        }
    }
}
