/*
 * Fetches an EMV CA key file through the payment processor and saves it when its version differs
 * from the stored one. DownloadKeyFromGateway builds a switch-style request, runs it synchronously
 * on a separate thread, and passes the raw XML reply to ProcessResponse. ProcessResponse checks
 * the reply code, normalises line endings, reads the version from the first line and compares it
 * with the helper's current version.
 */
using VelraLio.Hardware.PinPad.Interfaces;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities.CommonInterfaces;
using static Common.Utilities.Utilities.XmlUtilities;
using System.Text;
using System.Threading;

namespace VelraLio.Hardware.PinPad.Classes
{
    internal class CaKeyUpdator : ICaKeyUpdator
    {
        private readonly ICaKeyFile _caKeyFileHelper;
        private readonly IProcessor _processor;

        public CaKeyUpdator(ICaKeyFile caKeyFileHelper, IProcessor processor)
        {
            _processor = processor;
            _caKeyFileHelper = caKeyFileHelper;
        }

        /// <summary>
        /// message is set on every failure and when the file is already current; after a successful
        /// update it keeps the caller's value.
        /// </summary>
        public bool DownloadKeyFromGateway(ref string message, bool silent = false)
        {
            var request = GetCaKeyRequest(silent);
            var response = string.Empty;
            // If the processor throws, response stays empty and an error is reported from the
            // response check.
            var thread = new Thread(() => { try { response = _processor.ProcessRequest(request); } catch { response = string.Empty; } });
            // Join blocks the caller until the processor call on this single-threaded-apartment
            // thread ends.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            return ProcessResponse(response, ref message);
        }

        private string GetCaKeyRequest(bool silent)
        {
            var sb = new StringBuilder();
            sb.Append(" /Function:EMVCAKeyRetrieval");
            sb.Append(" \"/SpecVersion:XWeb3.6\"");
            sb.Append(" \"/ApplicationName:VelraLio\"");
            sb.Append(" \"/ApplicationVersion:8.0R1\"");
            sb.Append(" \"/ApplicationPassword:<APPLICATION_PASSWORD>\"");
            sb.Append(" /Client_Operation:DTG");

            // silent adds a switch asking the processor to suppress its UI.
            if (silent)
            {
                sb.Append(" /Client_SuppressUi:True");
            }

            return sb.ToString();
        }

        private bool ProcessResponse(string response, ref string message)
        {
            if (!response.ToUpper().Contains("<RESPONSECODE>"))
            {
                message = "Error communicating with host";
                return false;
            }

            // A missing or non-numeric code leaves responseCode at 0, so only a reply carrying
            // exactly 29 gets past the next check.
            int.TryParse(Utility.GetXmlNodeValue(response, "ResponseCode"), out var responseCode);

            if (responseCode != 29)
            {
                var respMessage = Utility.GetXmlNodeValue(response, "ResponseDescription");
                message = respMessage.Length > 0 ? respMessage : "Error communicating with host";
                return false;
            }

            var caKeyFile = Utility.GetXmlNodeValue(response, "CAKeyFileContents");

            CleanUpCaKeyContents(ref caKeyFile);
            var version = GetVersionFromFileContents(caKeyFile);
            var currentVersion = _caKeyFileHelper.GetCurrentCaKeyFileVersion();

            // Example: contents starting "GP_CAKey 12\r\n" yield version "12"; if the helper also
            // reports "12", nothing is written.
            if (version == currentVersion)
            {
                message = "CAKey file is up to date.";
                return true;
            }

            // The stored version setting advances only after the file contents are saved; a failed
            // save returns false.
            if (_caKeyFileHelper.SaveCaKeyCsvData(version, caKeyFile))
            {
                _caKeyFileHelper.SaveSetting("CaKeyFileVersionCurrent", version);
            }
            else
            {
                message = "Error saving CAKey file.";
                return false;
            }

            return true;
        }

        private void CleanUpCaKeyContents(ref string caKeyFileContents)
        {
            // Contents that already hold any CRLF are left as they are, so only purely
            // LF-separated text is converted.
            if (caKeyFileContents.Contains("\n") && !caKeyFileContents.Contains("\r\n"))
            {
                caKeyFileContents = caKeyFileContents.Replace("\n", "\r\n");
            }
        }

        private string GetVersionFromFileContents(string caKeyFile)
        {
            var version = string.Empty;
            var i = caKeyFile.IndexOf("\r\n");

            // Requiring i > 0 means contents with no CRLF, or starting with one, produce an empty
            // version.
            if (i > 0)
            {
                version = caKeyFile.Substring(0, i).Replace("GP_CAKey", "").Trim();
            }

            return version;

        }
    }
}
