using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    using System;
    using System.IO;

    /// <summary>
    /// Class that will hold the custom EMV tag values for the virtual device. 
    /// </summary>
    public class VirtualEmvData
    {
        /// <summary>
        /// EMV Tag 9F26 (Application Cryptogram)
        /// </summary>
        public string EMVApplicationCryptogram;

        /// <summary>
        /// EMV Tag 82 (Application Interchange Profile)
        /// </summary>
        public string EMVApplicationInterchangeProfile;

        /// <summary>
        /// EMV Tag 9F36 (Application Transaction Counter)
        /// </summary>
        public string EMVApplicationTransactionCounter;

        /// <summary>
        /// EMV Tag 9F08 (Application Version Number)
        /// </summary>
        public string EMVApplicationVersionNumber;

        /// <summary>
        /// EMV Tag 9F34 (Cardholder Verification Method Result)
        /// </summary>
        public string EMVCardholderVerificationMethodResults;

        /// <summary>
        /// EMV Tag 5F2A (Transaction Currency Code)
        /// </summary>
        public string EMVCryptogramCurrencyCode;

        /// <summary>
        /// EMV Tag 9F27 (Cryptogram Information Data)
        /// </summary>
        public string EMVCryptogramInformationData;

        /// <summary>
        /// EMV Tag 84 (Dedicated File Name)
        /// </summary>
        public string EMVDedicatedFileName;

        /// <summary>
        /// EMV Tag 9F10 (Issuer Application Data)
        /// </summary>
        public string EMVIssuerApplicationData;

        /// <summary>
        /// EMV Tag 9F33 (Terminal Capabilities)
        /// </summary>
        public string EMVTerminalCapabilityProfile;

        /// <summary>
        /// EMV Tag 9F1A (Terminal Country Code)
        /// </summary>
        public string EMVTerminalCountryCode;

        /// <summary>
        /// EMV Tag 9F35 (Terminal Type)
        /// </summary>
        public string EMVTerminalType;

        /// <summary>
        /// EMV Tag 95 (Terminal Verification Results)
        /// </summary>
        public string EMVTerminalVerificationResults;

        /// <summary>
        /// EMV Tag 9A (Transaction Date)
        /// </summary>
        public string EMVTransactionDate;

        /// <summary>
        /// EMV Tag 9C (Transaction Type)
        /// </summary>
        public string EMVTransactionType;

        /// <summary>
        /// EMV Tag 9F37 (Unpredictable Number)
        /// </summary>
        public string EMVUnpredictableNumber;

        /// <summary>
        /// EMV Tag 9F6E (Form Factor Indicator)
        /// </summary>
        public string EMVFormFactorIndicator;

        /// <summary>
        /// EMV Tag 9F7C (Customer Exclusive Data)
        /// </summary>
        public string EMVCustomerExclusiveData;

        /// <summary>
        /// EMV Tag 99 (Transaction PIN Data)
        /// </summary>
        public string EMVTransactionPINData;

        /// <summary>
        /// EMV Tag 5F20 (Transaction Cardholder Name)
        /// </summary>
        public string EMVCardholderName;

        /// <summary>
        /// EMV Tag 9F41 (Transaction Sequence Counter)
        /// </summary>
        public string EMVTransactionSequenceCounter;

        /// <summary>
        /// EMV Tag 8A (Response Code)
        /// </summary>
        public string EMVResponseCode;

        /// <summary>
        /// Carries issuer script results with no tag noted, unlike the fields around it.
        /// </summary>
        public string EMVIssuerScriptResults;

        /// <summary>
        /// EMV Tag 5F34 (PAN Sequence Number)
        /// </summary>
        public string EMVCardSequenceNumber;

        /// <summary>
        /// EMV Tag 9F12 (Application Preferred Name)
        /// </summary>
        public string EMVApplicationPreferredName;

        /// <summary>
        /// EMV Tag 50 (Application Label)
        /// </summary>
        public string EMVApplicationLabel;

        /// <summary>
        /// EMV Tag 9B (Transaction Status Information)
        /// </summary>
        public string EMVTransactionStatusInformation;

        /// <summary>
        /// Boolean to tell if PIN was verified with SCRIPT COMMAND.
        /// </summary>
        public bool PinVerified;
    }
}
