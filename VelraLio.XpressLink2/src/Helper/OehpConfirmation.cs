/*
 * Sends a completion signal for a finished transaction when the library parameters ask for one.
 * HandleConfirmation first checks that SENDCOMPLETEDSIGNAL, a non-blank URLTOSENDCOMPLETION,
 * XWEBTERMINALID, XWEBID and OTK are all present. BuildFollowUpTransaction then converts the
 * stored raw XML response to JSON and wraps it, together with those parameters, in an
 * OehpConfirmationTransaction that gets processed. Dispose clears the processor and raw data
 * passed to the constructor.
 */
using System;
using System.Xml;
using Common.Utilities.CommonInterfaces;
using Newtonsoft.Json;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.OehpConfirmation;

namespace VelraLio.XpressLink2.Helper
{
    internal class OehpConfirmation : IDisposable
    {
        internal IProcessor Processor;
        internal string RawData;

        internal OehpConfirmation(IProcessor processor, string rawData)
        {
            Processor = processor;
            RawData = rawData;
        }

        internal void HandleConfirmation()
        {
            if (!IsFollowUpConfirmationNeeded())
            {
                return;
            }

            // Can still return null when RawData is blank, because the builder repeats the
            // parameter checks and also requires a non-blank response.
            var followUpTrxn = BuildFollowUpTransaction(RawData);
            if (followUpTrxn == null)
            {
                return;
            }

            string result;
            // The result string is discarded, so nothing about the outcome reaches the caller.
            followUpTrxn.Process(out result);
        }

        internal virtual bool IsFollowUpConfirmationNeeded()
        {
            // SENDCOMPLETEDSIGNAL is checked only for presence, so any value, even a blank one,
            // enables the follow-up.
            return LibraryManager.Parameters.ContainsKey("SENDCOMPLETEDSIGNAL") &&
                      LibraryManager.Parameters.ContainsKey("URLTOSENDCOMPLETION") &&
                      !string.IsNullOrWhiteSpace(LibraryManager.Parameters["URLTOSENDCOMPLETION"]) &&
                      LibraryManager.Parameters.ContainsKey("XWEBTERMINALID") &&
                      LibraryManager.Parameters.ContainsKey("XWEBID") &&
                      LibraryManager.Parameters.ContainsKey("OTK");
        }

        internal virtual OehpConfirmationTransaction BuildFollowUpTransaction(string rawResponse)
        {
            if (!LibraryManager.Parameters.ContainsKey("SENDCOMPLETEDSIGNAL") ||
                !LibraryManager.Parameters.ContainsKey("URLTOSENDCOMPLETION") ||
                (LibraryManager.Parameters.ContainsKey("URLTOSENDCOMPLETION") &&
                 string.IsNullOrWhiteSpace(LibraryManager.Parameters["URLTOSENDCOMPLETION"])) ||
                (!LibraryManager.Parameters.ContainsKey("XWEBTERMINALID") ||
                 !LibraryManager.Parameters.ContainsKey("XWEBID") ||
                 !LibraryManager.Parameters.ContainsKey("OTK") ||
                 string.IsNullOrWhiteSpace(rawResponse)))
            {
                return null;
            }

            // Setting XmlResolver to null stops external resources named in the document from
            // being fetched. Only the exact UTF-16 declaration string is stripped. LoadXml throws
            // on malformed XML, and nothing in this class catches that.
            var xdoc = new XmlDocument { XmlResolver = null };
            xdoc.LoadXml(rawResponse.Replace(@"<?xml version=""1.0"" encoding=""utf-16""?>", ""));
            // The whole document, root element included, becomes the JSON sent as RawResponse.
            var json = JsonConvert.SerializeXmlNode(xdoc);

            var confirmationTrxn = new OehpConfirmationTransaction(Processor)
            {
                CustomUrl = LibraryManager.Parameters["URLTOSENDCOMPLETION"],
                TerminalId = LibraryManager.Parameters["XWEBTERMINALID"],
                XWebId = LibraryManager.Parameters["XWEBID"],
                Otk = LibraryManager.Parameters["OTK"],
                RawResponse = json
            };

            return confirmationTrxn;
        }

        public void Dispose()
        {
            Processor = null;
            RawData = null;
            GC.SuppressFinalize(this);
        }
    }
}
