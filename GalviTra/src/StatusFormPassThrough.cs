/*
 * Runs the direct-to-gateway route synchronously with no window. It configures a ProcessingHandler
 * built without UI, starts its polling worker and pumps events until the worker finishes. The
 * reply, or null on failure, is then left in ProcessHandler.GatewayResponse.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using NORNEZA.XLCloud;
using NORNEZA.XLCloud.Helper;
using Common.Utilities.Utilities;

namespace GalviTra
{
    public class StatusFormPassThrough
    {
        internal StatusFormPassThrough()
        {
            ProcessHandler = new NORNEZA.XLCloud.ProcessingHandler(false);
        }

        internal NORNEZA.XLCloud.ProcessingHandler ProcessHandler { get; set; }

        internal void ShowDtg(string xmlText, Dictionary<string, string> parameters)
        {
            ProcessHandler.Enabled = true;
            ProcessHandler.Parameters = parameters;
            ProcessHandler.XmlText = xmlText;
            ProcessHandler.XWebIntegrationMethodChoice = XWebIntegrationMethod.DirectToGateway;

            ProcessHandler.DirectToGatewayCall();

            while (ProcessHandler.BackgroundWorkerPolling.IsBusy)
            {
                try
                {
                    CrossPlatformUtilities.ApplicationDoEvents();
                }
                catch (Exception)
                {
                    // If pumping events throws, the loop sleeps 250 ms instead and keeps waiting
                    // for the worker.
                    System.Threading.Thread.Sleep(250);
                }
            }
        }
    }
}
