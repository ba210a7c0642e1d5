namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Online Capture EMV
    /// </summary>
    public abstract class CreditOnlineCaptureEmv : CreditOnlineCapture
    {
        /// <summary>
        /// Adds nothing to online capture; no chip fields are sent.
        /// </summary>
        protected CreditOnlineCaptureEmv()
        {
        }
    }
}
