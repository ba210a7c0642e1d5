using System;
using System.Linq;

namespace Common.Data.Virtualization
{
    /// <summary>
    /// Defines the contract between Virtualization and Data
    /// </summary>
    internal interface IConsolidatedRecorder
    {
        /// <summary>
        /// Gets the DFT Device Recorder Filename - where all the recordings
        /// are stored
        /// </summary>
        string PinPadDeviceRecoderFileName { get; }
        
        /// <summary>
        /// Records the Edge Express Request
        /// </summary>
        /// <param name="request">Request String</param>
        void LogEdgeExpressRequest(string request);

        /// <summary>
        /// Logs and responses comming from Edge Express.
        /// </summary>
        /// <param name="response">Response</param>
        void LogEdgeExpressResponse(string response);
        
        /// <summary>
        /// Logs all the requests to edge gateway module.
        /// </summary>
        /// <param name="request">Request Comming to Edge Gateway</param>
        void LogEdgeGatewayRequest(string request);


        /// <summary>
        /// Logs all the responses to edge gateway module
        /// </summary>
        /// <param name="response">Response Comming from Edge Gateway</param>
        void LogEdgeGatewayResponse(string response);

        /// <summary>
        /// Starts a new recording.
        /// </summary>
        void StartNewRecord();

        /// <summary>
        /// Readys the record to be stored and flushes the record.
        /// </summary>
        void CaptureCurrentRecord();
    }
}
