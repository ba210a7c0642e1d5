/*
 * Keeps the web-gateway settings of one INI file as watchable string, bool and int values, built
 * on IniFileUtilities, which is given the file path. The public constants give default reporting
 * addresses and the words that the mode, POS type and track capability settings can take. The
 * matching properties are plain strings, though, and their setters accept any text. Each setter
 * stores its value and then calls Notify with the property's name. No member here reads or writes
 * the file.
 */
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
    public class ModelXWebIni : IniFileUtilities
    {
        /// <summary>
        /// Nothing here assigns these defaults to ReportingProductionUrl or ReportingTestUrl, so
        /// those properties start null until something sets them.
        /// </summary>
        public const string DefaultReportingProductionUrl = "https://gw.gateway.example:29716/x-chargeweb.dll";
        public const string DefaultReprotingTestUrl = "https://test.gateway.example:28716/x-chargeweb.dll";
        /// <summary>
        /// Mode does not check its value against these words, so "production" in lower case would
        /// be stored unchanged and would not equal XwebModeProd in an ordinal comparison.
        /// </summary>
        public const string XwebModeProd = "PRODUCTION";
        public const string XwebModeTest = "TEST";
        public const string XwebModeDev = "DEVELOPMENT";
        public const string XwebPostypePc = "PC";
        public const string XwebPostypeTerm = "TERMINAL";
        public const string XwebPostypeEcr = "ECR";
        public const string XwebPostypeFuel = "FUEL_DISPENSER";
        public const string XwebTrackcapsNone = "NONE";
        public const string XwebTrackcaps1 = "TRACK1";
        public const string XwebTrackcaps2 = "TRACK2";
        public const string XwebTrackcapsBoth = "BOTH";

        #region Backing Fields (XWEBIni)

        private bool _useDevPort;

        private bool _logCheckBase64Data;

        private int _globalToXWebConversionMonthsToProcess;

        private string _reportingTestPort;

        #endregion

        /// <summary>
        /// Only forwards the path to the base, so every field below starts at its default value.
        /// </summary>
        public ModelXWebIni(string iniFilePath)
            : base(iniFilePath)
        {
        }

        #region Public Properties

        #region XWEBIni

        /// <summary>
        /// These backing fields are declared inside the Public Properties region rather than the
        /// Backing Fields region above, but they are private and used in the same way.
        /// </summary>
        private string _primaryUrl;
        private string _mode;


        private string _posType;
        private string _trackCapabilities;
        private string _pinCapabilities;


        private string _reportingProductionPort;

        private string _reportingProductionUrl;
        private string _reportingTestUrl;
        private bool _allowCustomUrl;
        private bool _partialApprovalSupport;


        public string PrimaryUrl
        {
            get { return _primaryUrl; }
            set
            {
                _primaryUrl = value;
                Notify("PrimaryUrl");
            }
        }


        public string ReportingProductionUrl
        {
            get { return _reportingProductionUrl; }
            set
            {
                _reportingProductionUrl = value;
                Notify("ReportingProductionUrl");
            }
        }

        public string ReportingTestUrl
        {
            get { return _reportingTestUrl; }
            set
            {
                _reportingTestUrl = value;
                Notify("ReportingTestUrl");
            }
        }

        public bool AllowCustomUrl
        {
            get { return _allowCustomUrl; }
            set
            {
                _allowCustomUrl = value;
                Notify("AllowCustomUrl");
            }
        }

        public bool PartialApprovalSupport
        {
            get { return _partialApprovalSupport; }
            set
            {
                _partialApprovalSupport = value;
                Notify("PartialApprovalSupport");
            }
        }


        public string Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                Notify("Mode");
            }
        }


        public string PosType
        {
            get { return _posType; }
            set
            {
                _posType = value;
                Notify("PosType");
            }
        }


        public string TrackCapabilities
        {
            get { return _trackCapabilities; }
            set
            {
                _trackCapabilities = value;
                Notify("TrackCapabilities");
            }
        }


        public string PinCapabilities
        {
            get { return _pinCapabilities; }
            set
            {
                _pinCapabilities = value;
                Notify("PinCapabilities");
            }
        }


        /// <summary>
        /// Both port settings are strings with no numeric check, and they are stored separately
        /// from the URL properties.
        /// </summary>
        public string ReportingProductionPort
        {
            get { return _reportingProductionPort; }
            set
            {
                _reportingProductionPort = value;
                Notify("ReportingProductionPort");
            }
        }


        public string ReportingTestPort
        {
            get { return _reportingTestPort; }
            set
            {
                _reportingTestPort = value;
                Notify("ReportingTestPort");
            }
        }

        public int GlobalToXWebConversionMonthsToProcess
        {
            get { return _globalToXWebConversionMonthsToProcess; }
            set
            {
                _globalToXWebConversionMonthsToProcess = value;
                Notify("GlobalToXWebConversionMonthsToProcess");
            }
        }

        public bool LogCheckBase64Data
        {
            get { return _logCheckBase64Data; }
            set
            {
                _logCheckBase64Data = value;
                Notify("LogCheckBase64Data");
            }
        }


        /// <summary>
        /// Independent of Mode; nothing here ties this flag to XwebModeDev or changes the reporting
        /// port.
        /// </summary>
        public bool UseDevPort
        {
            get { return _useDevPort; }
            set
            {
                _useDevPort = value;
                Notify("UseDevPort");
            }
        }

        #endregion

        #endregion
    }
}
