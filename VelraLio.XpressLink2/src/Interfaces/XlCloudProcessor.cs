/*
 * Runs each request through the XLCloud client on a new single-threaded-apartment thread and
 * returns the client's reply.
 */
using System.Threading;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.XpressLink2.Interfaces
{
    internal class XlCloudProcessor : IProcessor
    {
        public string ProcessRequest(string request)
        {
            string retVal = string.Empty;

            var thread = new Thread(() =>
                {
                    retVal = NORNEZA.XLCloud.Client.ProcessRequest(request);
                });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks the caller until the thread finishes, so retVal has been set by the
            // lambda before it is returned.
            thread.Join();

            return retVal;
        }
    }
}
