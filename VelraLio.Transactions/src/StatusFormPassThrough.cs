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

        /// <summary>
        /// Starts a hosted payment form call and blocks until it ends. Having no window, it opens
        /// the form in the default browser; the handler's close requests, or the end of its
        /// polling, end the wait. UI messages are pumped meanwhile, as in ShowDtg.
        /// </summary>
        internal void ShowHpf(string xmlText, Dictionary<string, string> parameters)
        {
            var closed = false;
            ProcessHandler.Enabled = true;
            ProcessHandler.Parameters = parameters;
            ProcessHandler.XmlText = xmlText;
            ProcessHandler.XWebIntegrationMethodChoice = XWebIntegrationMethod.HostedPaymentForm;
            ProcessHandler.NavigateWeb += (source, url) =>
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                }
                catch (Exception)
                {
                    // No polling follows a form that could not be shown.
                    closed = true;
                    throw;
                }
            };
            ProcessHandler.CloseStatusWindow += (source, e) => closed = true;
            ProcessHandler.AutoCloseWindow += (source, e) => closed = true;
            ProcessHandler.BackgroundWorkerPolling.RunWorkerCompleted += (source, e) => closed = true;
            ProcessHandler.HostedPaymentFormCall();

            while (!closed)
            {
                try
                {
                    CrossPlatformUtilities.ApplicationDoEvents();
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
        }
    }
}
