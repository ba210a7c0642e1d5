using NORNEZA.Services.Interfaces;
using VelraLio.XpressLink2;

namespace NORNEZA.Services
{
    /// <summary>
    /// Each call creates its own XLEmv, waits for Execute to return, and hands back its raw
    /// response text.
    /// </summary>
    public class PrebuiltTransactions : IPrebuiltTransactions
    {
        /// <summary>
        /// Run a pre-set transaction to edit the device setup
        /// </summary>
        /// <returns>device setup type xml</returns>
        public string RunDeviceSetup()
        {
            string xl2Responses;
            var xl2Em = new XLEmv();
            // The filter limits the setup edit to RcmDevices.
            xl2Em.Execute("/TRANSACTIONTYPE:PPDEDITSETUP /EDITSETUPFILTER:RcmDevices", out xl2Responses);
            return xl2Responses;

        }
        /// <summary>
        /// Close a device
        /// </summary>
        public string CloseDevice()
        {
            string xl2Responses;
            var xl2Em = new XLEmv();
            xl2Em.Execute("/TRANSACTIONTYPE:PPDCLOSE", out xl2Responses);
            return xl2Responses;
        }
    }
}
