using System;
using System.Linq;
using System.Text;
using Common.Utilities.Logging;
using NORNEZA.XLCloud.Helper;

namespace VelraLio.Transactions.Helper
{
    /// <summary>
    /// UsEbt Elements
    /// </summary>
    internal class UsEbtElements : UsDebitElements
    {
        /// <summary>
        /// Get Request -- Creates an XWeb Request String
        /// </summary>
        /// <returns>String</returns>
        public override string GetRequest()
        {
            // Adds nothing to the debit fields yet, so EBT requests match debit requests.
            var request = new StringBuilder();
            request.Append(base.GetRequest());
            return request.ToString();
        }

        /// <summary>
        /// Validate Request -- Validates the fields.
        /// </summary>
        /// <param name="errorMsg">string</param>
        /// <returns>boolean</returns>
        public override bool ValidateRequest(out string errorMsg)
        {
            // Assigned only because an out parameter must be set before the base call overwrites
            // it.
            errorMsg = "";

            return base.ValidateRequest(out errorMsg);
        }
    }
}
