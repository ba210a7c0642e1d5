/*
 * Drives a payment request through the gateway on background workers, either as a hosted payment
 * form or as a single direct post. For the hosted form, the OTK worker gets a one-time key, or
 * takes one from Parameters. Its completion handler then raises NavigateWeb with the form URL and
 * starts the polling worker, which reposts a cached POLL request until a final ResponseCode
 * arrives. For the direct route, the polling worker posts XmlText once. Both routes leave the raw
 * reply in GatewayResponse. One lazily created Gateway is shared so Abort can reach the post in
 * flight, and EarlyClose keeps the OTK path quiet after an abort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using NORNEZA.XLCloud.Helper;
using Common.Utilities.Utilities;
using VelraLio.XpressLink2.Helper;


namespace NORNEZA.XLCloud
{
    internal class ProcessingHandler
    {
        /// <summary>
        /// With showUi false the polling worker neither reports progress nor raises
        /// PollingProgress, which is how StatusFormPassThrough runs it. The handlers are attached
        /// once here, so a worker can be started again only after it finishes, since RunWorkerAsync
        /// throws while the worker is busy.
        /// </summary>
        public ProcessingHandler(bool showUi = true)
        {
            _showUi = showUi;
            ResponseCode = string.Empty;

            BackgroundWorkerOtk = new BackgroundWorker();
            BackgroundWorkerOtk.DoWork += backgroundWorkerOtk_DoWork;
            BackgroundWorkerOtk.RunWorkerCompleted += backgroundWorkerOtk_RunWorkerCompleted;

            BackgroundWorkerPolling = new BackgroundWorker();
            BackgroundWorkerPolling.DoWork += backgroundWorkerPolling_DoWork;
            if (_showUi)
            {
                BackgroundWorkerPolling.ProgressChanged += backgroundWorkerPolling_ProgressChanged;
                BackgroundWorkerPolling.WorkerReportsProgress = true;
            }
            BackgroundWorkerPolling.RunWorkerCompleted += backgroundWorkerPolling_RunWorkerCompleted;
        }

        /// <summary>
        /// These events are invoked without a null check, so a handler must be attached before the
        /// path that raises it runs; the direct-to-gateway path raises none of them.
        /// </summary>
        internal event CloseWindow CloseStatusWindow;
        internal event IsAutoClose AutoCloseWindow;
        internal event PollingProgressChanged PollingProgress;
        internal event NavigateWeb NavigateWeb;

        private bool _showUi;

        /// <summary>
        /// While false, the hosted-form loop skips its wait between polls and returns after its
        /// first post, whatever code comes back.
        /// </summary>
        internal bool Enabled { get; set; }

        internal BackgroundWorker BackgroundWorkerOtk { get; set; }

        internal BackgroundWorker BackgroundWorkerPolling { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        // Gateway is loaded on demand, added complications to guard against multiple
		// instances that keep the object from being a singleton
        private Gateway _myGateway;
        /// <summary>
        /// The same Gateway instance serves every post, because Gateway.Abort can only cancel a
        /// request held by the instance that started it.
        /// </summary>
        private Gateway Gw {
	        get { return _myGateway ?? (_myGateway = new Gateway()); }
        }

        public string ResponseCode { get; set; }

        public string XmlText { get; set; }

        /// <summary>
        /// Set from Parameters or by GetOtk on code 100; Hpf does nothing while it is null, and
        /// GetPollingString sends it.
        /// </summary>
        private string _otk;

        /// <summary>
        /// Null while a poll reports 102 or after a failed post; otherwise the raw reply text,
        /// which GetOtk also writes here.
        /// </summary>
        internal string GatewayResponse;

        /// <summary>
        /// Set by Abort; it stops the OTK completion handler from opening the form and keeps GetOtk
        /// from logging errors.
        /// </summary>
        internal bool EarlyClose { get; set; }

        /// <summary>
        /// When true, the polling loop skips its wait and posts again at once.
        /// </summary>
        internal bool Approved { get; set; }

        /// <summary>
        /// Cache for GetPollingString, built on first use.
        /// </summary>
        private string _pollingString;
        
        internal bool DoneLoading { get; set; }

        public string ParsedVisualEnhancements { get; set; }


        /// <summary>
        /// Provides all the choices a client can make, depending on integration.
        /// </summary>
        internal XWebIntegrationMethod XWebIntegrationMethodChoice;

        /// <summary>
        /// Returns the progress of the current hosted payment form response.
        /// </summary>
        internal ProgressStates Progress { get; set; }

        /// <summary>
        /// Only starts the OTK worker; the form opens from its completion handler, so Parameters
        /// and XmlText must be set first.
        /// </summary>
        internal void HostedPaymentFormCall()
        {
            BackgroundWorkerOtk.RunWorkerAsync();
        }

        /// <summary>
        /// If the polling worker is still busy, RunWorkerAsync throws; that is only logged, and the
        /// earlier run goes on.
        /// </summary>
        internal void DirectToGatewayCall()
        {
            try
            {
                BackgroundWorkerPolling.RunWorkerAsync();
                EventLogger.Log.LogStatus("Result call loop initiated.");
            }
            catch (Exception ex)
            {
                EventLogger.Log.LogError("Hosted Payment form call failed: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Runs on the worker thread. GetOtk stores the key in _otk, adds it to Parameters and
        /// writes the raw reply into GatewayResponse, which the completion handler then clears.
        /// </summary>
        void backgroundWorkerOtk_DoWork(object sender, DoWorkEventArgs e)
        {
			// If OTK is in Parameters this must be DTG, otherwise lets try to get an OTK
            if (Parameters.ContainsKey("OTK"))
            {
                _otk = Parameters["OTK"];
            }
            else
            {
                GetOtk(XmlText, Parameters, out GatewayResponse);
            }
        }

        /// <summary>
        /// When no key was obtained the status window is closed; Hpf is still called but returns at
        /// once. Clearing GatewayResponse keeps the OTK reply from being taken as the payment
        /// result.
        /// </summary>
        private void backgroundWorkerOtk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (EarlyClose)
            {
                return;
            }

            if (_otk == null)
            {
                CloseStatusWindow.Invoke(this, new EventArgs());
            }

            GatewayResponse = null;
            Hpf();
        }

        /// <summary>
        /// Handles obtaining XWeb Result responses, as well as signals the close window for Direct to Gateway, processing is done
        /// </summary>
        /// <param name="sender">The calling object</param>
        /// <param name="e">Any parameters</param>
        public void backgroundWorkerPolling_DoWork(object sender, DoWorkEventArgs e)
        {
			// Check call back for the selected interface (not currently available with dll interface)
			if (XWebIntegrationMethodChoice == XWebIntegrationMethod.HostedPaymentForm)
            {
                bool terminateFunction = false;

                DateTime lastCall = DateTime.Now;
                // The first call direct after the hpf form is shown, the second call is after 5 seconds
                bool isFirstCall = true; 
				// we loop on this until we get merchant input or an error
                while (!terminateFunction)
                {
                    if (!isFirstCall && !Approved) // if form is just showing or was approved, don't wait
                    {
                        // Seconds is the seconds part of the elapsed time. For example, 3.4
                        // seconds after the last post gives 3, so the thread sleeps 100 ms and
                        // checks again; from 5.0 seconds on, the post goes out.
                        if (DateTime.Now.Subtract(lastCall).Seconds < 5 && Enabled)
                        {
                            System.Threading.Thread.Sleep(100);
                            if (_showUi)
                            {
                                // Value 2 marks waiting between polls and 3 a failed post; the
                                // ProgressChanged handler does not look at the value.
                                BackgroundWorkerPolling.ReportProgress(2);
                            }
                            continue;
                        }
                    }
                    isFirstCall = false;
                    lastCall = DateTime.Now;
                    // The same cached request is sent on every pass, with the same OTK and
                    // credentials.
                    string resultString = GetPollingString();
                    string customGatewayUrl = null;
                    if (Parameters.ContainsKey("Client_CustomURL"))
                    {
                        customGatewayUrl = Parameters["Client_CustomURL"];
                    }
                    string response;
                    // This overload ignores Client_Port, so polls use the default port. A failed
                    // post ends the loop with GatewayResponse left null, as Hpf or the last 102
                    // set it.
                    if (!Gw.Post(resultString, customGatewayUrl, true, out response))
                    {
                        if (_showUi)
                        {
                            BackgroundWorkerPolling.ReportProgress(3);
                        }
                        return;
                    }
                    EventLogger.Log.LogStatus("Result call submitted.");
					// Determine the result of the Gateway Post
                    var xmlDoc = new XmlDocument();
                    // LoadXml throws on a reply that is not XML, and that exception ends the
                    // worker.
                    xmlDoc.LoadXml(response);
                    var workingNodes = xmlDoc.GetElementsByTagName("ResponseCode");
                    // A reply without ResponseCode is treated as a gateway error and ends polling.
                    ResponseCode = workingNodes.Count > 0 ? workingNodes[0].InnerText : string.Empty;
                    EventLogger.Log.LogStatus("Result call response code obtained.");
                    EventLogger.Log.LogStatus("Result call returned with response code " + ResponseCode + " returned");
                    // Only 102 keeps the loop running; every other code, listed or not, stops it
                    // and keeps the full reply. An unlisted code also sets Progress to
                    // GatewayError.
                    switch (ResponseCode)
                    {
                        case "000"://Approved
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                        case "007"://Declined
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                        case "101"://Missing fields
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                        case "102"://In progress, continue;
                            GatewayResponse = null;
                            break;
                        case "103"://Client Aborted
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                        case "005"://Duplicate DataKey
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                        case "011": //Manual Entry Disallowed
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                        default:
                            EventLogger.Log.LogStatus(response);
                            Progress = ProgressStates.GatewayError;
                            terminateFunction = true;
                            GatewayResponse = response;
                            break;
                    }

                    if (!ResponseCode.Equals("102"))
                    {
                        // The window closes on any final code; without UI, the pass-through's
                        // AutoCloseWindow handler ends its wait.
                        AutoCloseWindow.Invoke(this, new EventArgs());
                    }

                    // With Enabled false, the loop makes exactly one post.
                    if (!Enabled)
                    {
                        return;
                    }
                }
            }
            else if (XWebIntegrationMethodChoice == XWebIntegrationMethod.DirectToGateway)
			{   // the direct to gateway sends once and waits for the result

                // Only this path passes Client_Port on to Gateway.Post, and it sends XmlText, the
                // body GetParameters built. There is no retry, so GatewayResponse ends up holding
                // the reply or null.
                string customPort = null;
                if (Parameters.ContainsKey("Client_Port"))
                {
                    customPort = Parameters["Client_Port"];
                }
                string customGatewayUrl = null;
                if (Parameters.ContainsKey("Client_CustomURL"))
                {
                    customGatewayUrl = Parameters["Client_CustomURL"];
                }
                if (!Gw.Post(XmlText, customGatewayUrl, customPort, true, out GatewayResponse))
                {
                    if (_showUi)
                    {
                        BackgroundWorkerPolling.ReportProgress(3);
                    }
                    return;
                }
            }
           
        }


        /// <summary>
        /// Hooked only when showUi is true; raises PollingProgress for both waiting and failure
        /// reports.
        /// </summary>
        private void backgroundWorkerPolling_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PollingProgress.Invoke(this, new EventArgs());
        }

        private void backgroundWorkerPolling_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (XWebIntegrationMethodChoice == XWebIntegrationMethod.DirectToGateway && Enabled)
            {
                return;
            }

        }

        private void Hpf()
        {
            {
                try
                {
                    if (_otk == null)
                    {
                        return;
                    }

                    GatewayResponse = null;
                    EventLogger.Log.LogStatus("Using URL: " + HpfUrl);
                    // For example, with _otk abc this gives the form URL followed by ?otk=abc.
                    // ParsedVisualEnhancements is appended as is, so any further query parameters
                    // in it need their own leading &.
                    string url = HpfUrl + "?otk=" + _otk + ParsedVisualEnhancements;
                        this.NavigateWeb.Invoke(this, url);
                    EventLogger.Log.LogStatus("Hosted Payment Form called.");
                    // Polling starts right after navigation, and its first post goes out without
                    // waiting.
                    BackgroundWorkerPolling.RunWorkerAsync();
                    EventLogger.Log.LogStatus("Result call loop initiated.");
                }
                catch (Exception ex)
                {
                    EventLogger.Log.LogError("Hosted Payment form call failed: " + ex.Message);
                }
            }
        }



        /// <summary>
        /// Read from the registry on each access. Only TestMode Test picks the integrator host;
        /// Dev, Cert and a missing value all give the production form, while GetGatewayUrl sends
        /// Dev and Cert to the test host.
        /// </summary>
        private static string HpfUrl {
            get
            {
                string testMode = CrossPlatformUtilities.GetRegistryString(RegistryToUse.HKeyLocalMachine, @"Software\XLCloud",
                    "TestMode");

                if (testMode == "Test")
                {
                    return "https://integrator.txn-service.example/hpf/hpf.aspx";
                }
                else
                {
                    return "https://online.txn-service.example/hpf/hpf.aspx";
                }
            }
        }


        /// <summary>
        /// Creates the polling string
        /// </summary>
        /// <returns></returns>
        private string GetPollingString()
        {
            // Built once per handler, so the OTK and credentials present at the first poll are
            // sent on every later poll, even if _otk changes.
            if (_pollingString != null)
            {
                return _pollingString;
            }

            var stringBuilder = new StringBuilder();
            var settings = new XmlWriterSettings {Indent = true};
            // Write simple elements. The WriteString method
            // expands the entities as it writes the text.
            using (var writer = XmlWriter.Create(stringBuilder, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("GatewayRequest");
                
                writer.WriteStartElement("XWebID");
                // XWebID, TerminalID, AuthKey and SpecVersion must be keys in Parameters, or the
                // dictionary indexer throws KeyNotFoundException. WriteString escapes these
                // values, unlike the raw writes in GetParameters.
                writer.WriteString(Parameters["XWebID"]);
                writer.WriteEndElement();
                
                writer.WriteStartElement("TerminalID");
                writer.WriteString(Parameters["TerminalID"]);
                writer.WriteEndElement();
                
                writer.WriteStartElement("AuthKey");
                writer.WriteString(Parameters["AuthKey"]);
                writer.WriteEndElement();
                
                writer.WriteStartElement("SpecVersion");
                writer.WriteString(Parameters["SpecVersion"]);
                writer.WriteEndElement();

                // Industry is optional and is sent only when present.
                if (Parameters.ContainsKey("Industry"))
                {
                    writer.WriteStartElement("Industry");
                    writer.WriteString(Parameters["Industry"]);
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("OTK");
                writer.WriteString(_otk);
                writer.WriteEndElement();

                writer.WriteStartElement("ResponseMode");
                writer.WriteString("POLL");
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                EventLogger.Log.LogStatus("Result call written.");
            }
            _pollingString = stringBuilder.ToString();
            return _pollingString;
        }

        /// <summary>
        /// Obtains the OTK from the gateway for the Hosted Payment Form
        /// </summary>
        /// <param name="xmlText">The current Xml string used to parse the OTK</param>
        /// <param name="parameters">The current parameters dictionary</param>
        /// <param name="result">The raw string Xml return from the gateway</param>
        /// <returns>whether or not the OTK was retrieved</returns>
        internal bool GetOtk(string xmlText, Dictionary<string, string> parameters, out string result)
        {
            // Null parameters return false with a null result, and nothing is posted.
            if (parameters == null)
            {
                result = null;
                return false;
            }
            string customUrl = null;
            if (parameters.ContainsKey("Client_CustomURL"))
            {
                customUrl = parameters["Client_CustomURL"];
            }
            // Uses the default port even when Client_Port is set. A failed post returns false with
            // a null result, and Gateway.Post has already logged it.
            if (Gw.Post(xmlText, customUrl, true, out result))
            {
                var xmlDoc = new XmlDocument();
                // LoadXml throws on a reply that is not XML, and the exception reaches the caller.
                xmlDoc.LoadXml(result);
                var workingNodes = xmlDoc.GetElementsByTagName("ResponseCode");
                if (workingNodes.Count == 0)
                {
                    if (EarlyClose)
                    {
                        return false;
                    }
                    EventLogger.Log.LogError("Unable to find ResponseCode");
                    return false;
                }
                string responseCode = workingNodes[0].InnerText;
                // Only code 100 means a key was issued. Any other code returns false, with result
                // still holding the raw reply.
                if (responseCode == "100")
                {
                    workingNodes = xmlDoc.GetElementsByTagName("OTK");
                    if (workingNodes.Count == 0)
                    {
                        if (EarlyClose)
                        {
                            return false;
                        }
                        EventLogger.Log.LogError("Unable to find OTK");
                        return false;
                    }
                    // Add throws ArgumentException if OTK is already a key, matched without regard
                    // to case in the dictionary from GetParameters; the OTK worker calls here only
                    // when the key is absent.
                    parameters.Add("OTK", workingNodes[0].InnerText);
                    _otk = workingNodes[0].InnerText;
                    // After an abort the key is still stored, but false is returned, so callers
                    // treat it as not obtained.
                    if (EarlyClose)
                    {
                        return false;
                    }
                    EventLogger.Log.LogStatus("OTK obtained.");
                    return true;
                }

                if (EarlyClose)
                {
                    return false;
                }
                EventLogger.Log.LogError("Error trying to obtain OTK.  ResponseCode: " + responseCode);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks the field rather than Gw so that aborting never creates a Gateway. Gateway.Abort
        /// acts only while a post is running.
        /// </summary>
        internal void Abort()
        {
            EarlyClose = true;
            if (_myGateway != null)
            {
                Gw.Abort();
            }
        }

    }
}
