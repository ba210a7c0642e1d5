/*
 * Gathers one transaction's traffic in memory: a request and response string and a numbered set of
 * gateway exchanges, plus the text of a per-transaction device file. CaptureCurrentRecord hands
 * all of it to a ConsolidatedRecorderDatabase under the current GUID and deletes the file;
 * StartNewRecord, also run by the constructor, picks a new GUID and file name and clears the
 * buffers. Exceptions in those two methods are swallowed.
 */
using Common.Utilities;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using System;
using System.Collections.Generic;



namespace Common.Data.Virtualization
{
    class ConsolidatedRecorder : IConsolidatedRecorder
    {
        private readonly ICommonIo _io;
        private readonly ConsolidatedRecorderDatabase _dataBase;

        /// <summary>
        /// Key is the exchange number starting at 1; slot 0 holds the request and slot 1 the
        /// response, which stays null until logged.
        /// </summary>
        Dictionary<int, string[]> _edgeGatewayInteractions;
        string _edgeExpressInput;
        string _edgeExpressOutput;
        int _currentEgwIndex;
        private string _transactionId;
        private string _pinPadDeviceRecoderFileName;

        public ConsolidatedRecorder()
        {
            _io = new CommonIo();
            _edgeGatewayInteractions = new Dictionary<int, string[]>();
            _dataBase = new ConsolidatedRecorderDatabase();
            StartNewRecord();
        }

        public string PinPadDeviceRecoderFileName
        {
            get
            {
                return _pinPadDeviceRecoderFileName;
            }
        }

        public void LogEdgeExpressRequest(string request)
        {
            if (request == null)
            {
                _edgeExpressInput = string.Empty;
            }

            _edgeExpressInput = request;
        }
        public void LogEdgeExpressResponse(string response)
        {
            if (response == null)
            {
                _edgeExpressOutput = string.Empty;
            }

            _edgeExpressOutput = response;
        }
        /// <summary>
        /// Adds a new exchange at the current index, so two requests without a response in between
        /// make Dictionary.Add throw on the repeated key.
        /// </summary>
        public void LogEdgeGatewayRequest(string request)
        {
            if (request == null)
            {
                request = string.Empty;
            }

            var intXtns = new string[2];
            intXtns[0] = request;
            _edgeGatewayInteractions.Add(_currentEgwIndex, intXtns);
        }
        /// <summary>
        /// Fills the response of the exchange opened by the last request and advances the index;
        /// with no pending request the indexer throws KeyNotFoundException.
        /// </summary>
        public void LogEdgeGatewayResponse(string response)
        {
            if (response == null)
            {
                response =string.Empty;
            }

            _edgeGatewayInteractions[_currentEgwIndex][1] = response;
            _currentEgwIndex++;
        }

        /// <summary>
        /// The previous device file is deleted before the name changes, so a record that was not
        /// captured loses its device data.
        /// </summary>
        public void StartNewRecord()
        {
            try
            {
                if (_io.File.Exists(_pinPadDeviceRecoderFileName))
                {
                    _io.File.Delete(_pinPadDeviceRecoderFileName);
                }

                _transactionId = Guid.NewGuid().ToString();

                _pinPadDeviceRecoderFileName
                    = _io.Path.Combine(
                        new[]
                        {
                            CrossPlatformUtilities.GetCommonApplicationFolder(),
                            "XpressLink2",
                            "PinPadDevice",
                            "VirtualDevice",
                            "DeviceResponseRecorder_" + _transactionId + ".xml"
                        });

                _edgeExpressInput = string.Empty;
                _edgeExpressOutput = string.Empty;
                _currentEgwIndex = 1;
                _edgeGatewayInteractions.Clear();
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Does not start a new record, so a second capture without StartNewRecord logs the same
        /// transaction id again; the device file is deleted only after the database write returns.
        /// </summary>
        public void CaptureCurrentRecord()
        {
            try
            {
                string pinPadData = string.Empty;

                if (_io.File.Exists(_pinPadDeviceRecoderFileName))
                {
                    pinPadData = _io.File.ReadAllText(_pinPadDeviceRecoderFileName);
                }

                _dataBase.LogTransaction(_transactionId, _edgeExpressInput, _edgeExpressOutput, pinPadData,
                    _edgeGatewayInteractions);

                if (_io.File.Exists(_pinPadDeviceRecoderFileName))
                {
                    _io.File.Delete(_pinPadDeviceRecoderFileName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
