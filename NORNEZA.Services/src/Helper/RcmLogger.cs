/*
 * Masks card and credential data out of messages before they reach the GenericLogger base, and
 * opens and closes the log around every write. Each Log call runs MaskSensitiveData, which, unless
 * Mode.isDebug is set, passes the message through MaskSensitiveField once per listed field, then
 * for AuthKey1..AuthKeyN with N read from <NumberOfTerminals>, then for XWebAuthKey.
 * MaskSensitiveField swaps value characters one for one with X in two forms: XML element text and
 * "/NAME:value" switches. LogParamdata writes only while Mode.isDebugSecure is off.
 */
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace NORNEZA.Services.Helper
{
    class RcmLogger: GenericLogger
    {
        /// <summary>
        /// Names are matched case-insensitively, both as &lt;Name&gt;…&lt;/Name&gt; elements and as
        /// /Name:value switches.
        /// </summary>
        List<string> _maskFields = new List<string> { "AuthKey", "AcctNum", "Track", "ExpDate", "PinDataBlock", "EMVTransactionPINData",
            "Alias",
            "DeviceEncryptedData",
            "EncryptedData",
            "CardCode",
            "AcctEnrollmentKey",
            "GPMerchantID",
            "OfflineVoiceAuthNumber",
            "UserID",
            "Password",
            "ApplicationName",
            "ApplicationVersion",
            "ApplicationPassword",
            "XWebRsaEncryptedData",
            "NEWPASSWORD",
            "NEWSECURITYANSWER",
            "NEWSECURITYQUESTIONID",
            "SECUREPASSWORD",
            "ACCOUNT",
            "TRACK",
            "EXPMONTH",
            "EXPYEAR" };

        public void Open()
        {
            Open(AppUtilities.GetAppName(SupportedApps.RCM), LogWrapFrequency.Never);
            CurrentLevel = LoggingLevel.Debug;
        }

        /// <summary>
        /// The log is opened and closed around each single write rather than held open; any
        /// exception closes it and makes the call return false instead of propagating.
        /// </summary>
        protected override bool Log(string message, LoggingLevel messageLevel)
        {
            var result = false;
            try
            {
                Open();
                result = base.Log(MaskSensitiveData(message), messageLevel);
                Close();
            }
            catch (Exception)
            {
                Close();
            }
            return result;
        }

        /// <summary>
        /// Returns the masked text without writing anything; the same debug-mode bypass applies.
        /// </summary>
        public string MaskParamData(string message)
        {
            message = MaskSensitiveData(message);
            return message;
        }

        public bool LogParamdata(string message, LoggingLevel messageLevel)
        {
            bool messageStatus = false;
            // With Mode.isDebugSecure set nothing is written and false is returned.
            if (!Mode.isDebugSecure)
            {
                messageStatus = Log(message, messageLevel);
            }
            return messageStatus;
        }

        /// <summary>
        /// Masks xml values for the sensitive data.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override string MaskSensitiveData(string message)
        {
            // In debug mode the message passes through unmasked.
            if (!Mode.isDebug)
            {
                foreach (string field in _maskFields)
                {
                    message = MaskSensitiveField(message, field);
                }

                // The AuthKey is a special case because we can have any number of encrypted auth keys based on the <NumberOfTerminals> value
                if (message.IndexOf("<NumberOfTerminals>") > -1 && message.IndexOf("</NumberOfTerminals>") > -1)
                {
                    // Only the first NumberOfTerminals element is read. Example: a value of 2
                    // masks AuthKey1 and AuthKey2; a zero, negative or non-numeric value masks
                    // none.
                    var start = message.IndexOf("<NumberOfTerminals>") + "<NumberOfTerminals>".Length;
                    var end = message.IndexOf("</NumberOfTerminals>");
                    var value = message.Substring(start, end - start);
                    var terminalCount = 0;
                    if (Int32.TryParse(value, out terminalCount))
                    {
                        for (var i = 1; i <= terminalCount; i++)
                        {
                            message = MaskSensitiveField(message, "AuthKey" + i);
                        }
                    }
                }
                // For EDGEXpress
                message = MaskSensitiveField(message, "XWebAuthKey");
            }
            return message;
        }

        /// <summary>
        /// Partially masks a xml field value.
        /// </summary>
        /// <param name="message">The XML containing the field to find and mask</param>
        /// <param name="field">The name of the field to mask</param>
        /// <returns></returns>
        private static string MaskSensitiveField(string message, string field)
        {
            // Positions are found in the original message and edits go into this copy; since
            // masking never changes the length, indices in both stay aligned.
            StringBuilder sb = new StringBuilder(message);
            // Mask Xml data
            var searchFrom = 0;
            while (message.ToUpper().IndexOf("<" + field.ToUpper() + ">", searchFrom) > -1)
            {
                // Example: in "<AcctNum>4111</AcctNum>", 7 + 2 puts tagStart at index 9, the first
                // digit, and tagEnd at the "</", so "4111" becomes "XXXX".
                var tagStart = message.ToUpper().IndexOf("<" + field.ToUpper() + ">", searchFrom) + field.Length + "<>".Length;
                var tagEnd = message.ToUpper().IndexOf("</" + field.ToUpper() + ">", tagStart);
                // A start tag with no closing tag stops element masking for this field; the switch
                // form below still runs.
                if (tagEnd < 0)
                {
                    break;
                }
                // Moving past this element lets a repeated element be masked in turn.
                searchFrom = tagEnd;
                // mask all chars after start tag upto start of end tag
                for (int i = tagStart; i < tagEnd; i++)
                {
                    sb[i] = 'X';
                }
            }
            // Mask Response values
            var valueFrom = 0;
            // Example: "/ACCOUNT:4111 /X:1" becomes "/ACCOUNT:XXXX /X:1"; the value ends at a
            // space, CR, LF or the end of the message.
            while (message.ToUpper().IndexOf("/" + field.ToUpper() + ":", valueFrom) > -1)
            {
                var tagEndIndex = message.ToUpper().IndexOf("/" + field.ToUpper() + ":", valueFrom) + field.Length + "/:".Length;
                valueFrom = tagEndIndex;
                for (int i = tagEndIndex; i < message.Length; i++)
                {
                    if (message[i] == '\r' || message[i] == '\n' || message[i] == ' ')
                    {
                        // found new line meaning end of tag data, exit;
                        break;
                    }
                    sb[i] = 'X';
                }
            }
            return sb.ToString();
        }
    }
}
