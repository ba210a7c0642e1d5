using System;
using System.Collections.Generic;
using Common.Utilities.Utilities;
using NORNEZA.XLCloud;
using NORNEZA.XLCloud.Helper;

namespace VelraLio.Transactions
{
    internal class StatusFormPassThrough
    {
        internal ProcessingHandler ProcessHandler { get; set; }

        internal StatusFormPassThrough()
        {
            ProcessHandler = new ProcessingHandler(false);
        }

        /// <summary>
        /// Starts a direct-to-gateway call and blocks until the polling worker finishes. UI
        /// messages are pumped meanwhile, so the form keeps responding.
        /// </summary>
        internal void ShowDtg(string xmlText, Dictionary<string, string> parameters)
        {
            ProcessHandler.Enabled = true;
            ProcessHandler.Parameters = parameters;
            ProcessHandler.XmlText = xmlText;
            ProcessHandler.XWebIntegrationMethodChoice = XWebIntegrationMethod.DirectToGateway;
            ProcessHandler.DirectToGatewayCall();
            
            while( ProcessHandler.BackgroundWorkerPolling.IsBusy)
            {
                try
                {
                    CrossPlatformUtilities.ApplicationDoEvents();
                }
                catch (Exception)
                {
                    // If pumping messages fails, wait 250 ms before checking the worker again.
                    System.Threading.Thread.Sleep(250);
                }
            }
        }

    }
}
