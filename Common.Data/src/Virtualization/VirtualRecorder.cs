/*
 * Holds a single ConsolidatedRecorder, built by the static constructor on first use of the class,
 * and shares it with all callers through Logger.
 */
using Common.Utilities;

namespace Common.Data.Virtualization
{
    static class VirtualRecorder
    {
        static private readonly IConsolidatedRecorder _logger;

        static VirtualRecorder()
        {
            _logger = new ConsolidatedRecorder();
        }

        static public IConsolidatedRecorder Logger
        {
            get
            {
                return _logger;
            }
        }

    }
}
