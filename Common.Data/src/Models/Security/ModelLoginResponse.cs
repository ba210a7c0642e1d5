/*
 * Carries a login attempt's outcome as plain auto-properties. The flags default to false and the
 * message to null.
 */
namespace Common.Data.Models.Security
{
    internal class ModelLoginResponse
    {
        #region Properties
        public bool AccountExpired { get; set; }
        public bool FinalAttemptReached { get; set; }

        public string ResponseMessage { get; set; }

        public bool Successful { get; set; }
        #endregion
    }
}
