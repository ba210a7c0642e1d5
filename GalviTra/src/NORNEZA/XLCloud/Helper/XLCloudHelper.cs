using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using NORNEZA.XLCloud;

namespace NORNEZA.XLCloud.Helper
{
    #region Enums to pass on a message dealing with Progress
    /// <summary>
    /// Used for determining the progress of the transaction from Requested to Completed.
    /// </summary>
    internal enum ProgressStates
    {
        /// <summary>
        /// Tells the program that there is no web result present. The request failed.
        /// </summary>
        NoResult,
        /// <summary>
        /// Tells the program that the result has been approved.
        /// </summary>
        Approved,
        /// <summary>
        /// Tells the program that the result is in pending state.
        /// </summary>
        Pending,
        /// <summary>
        /// Tells the program that the gateway has returned an error.
        /// </summary>
        GatewayError
    }
    #endregion

    #region Enums to Determine Integration Methods
    /// <summary>
    /// Specifies the type of Web Integration
    /// </summary>
    public enum XWebIntegrationMethod
    {
        /// <summary>
        /// The values are explicit. HostedPaymentForm is 0 and so is
        /// default(XWebIntegrationMethod), which means an unset field selects it. Keep both numbers
        /// fixed if the value is stored or compared as an integer.
        /// </summary>
        HostedPaymentForm = 0,
        DirectToGateway = 1,
    }
    #endregion
}
