/*
 * Phone-home logger that identifies its log source by the library name BravaTo.
 */
namespace BravaTo.Models
{
    using Common.Utilities.Logging;

    internal class OEUInstallerServiceLogger : PhoneHomeLogger
    {
        protected override string LibraryName()
        {
            return "BravaTo";
        }
    }
}
