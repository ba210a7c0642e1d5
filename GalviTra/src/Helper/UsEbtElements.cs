using System.Text;
using GalviTra.Properties;
using Common.Utilities.Utilities;

namespace GalviTra.Helper
{
    /// <summary>
    /// US EBT specific settings
    /// </summary>
    public class UsEbtElements
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UsEbtElements()
        {
        }

        #region Functions

        /// <summary>
        /// Get the xWeb request strings 
        /// </summary>
        /// <returns></returns>
        public string GetRequest()
        {
            // Adds no parameters, so the result is always empty and appending it changes nothing.
            StringBuilder requestString = new StringBuilder();


            return requestString.ToString();
        }

        /// <summary>
        /// Validates the EBT request.
        /// </summary>
        /// <param name="errorMsg">The error MSG.</param>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public bool ValidateRequest(out string errorMsg)
        {
            // Always succeeds with an empty message, because no EBT fields are checked.
            errorMsg = string.Empty;


            return true;
        }

        #endregion
    }
}
