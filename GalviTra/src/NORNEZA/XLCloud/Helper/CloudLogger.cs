/*
 * Writes log messages, under the app name that AppUtilities returns, through the GenericLogger
 * base after hiding sensitive values in them. Each Log call opens the log, masks the message,
 * passes it to the base and closes the log again. Masking runs a fixed list of field names through
 * MaskSensitiveField, which overwrites their values with X both inside matching XML tags and after
 * case-insensitive "/NAME:" markers.
 */
using System;
using System.Text;
using Common.Utilities.Logging;
using Common.Utilities.Utilities;

namespace NORNEZA.XLCloud.Helper
{
    internal class CloudLogger : GenericLogger
    {
        public CloudLogger()
        {

        }

        /// <summary>
        /// Opens and closes the log on every call with monthly wrapping, so no handle stays open
        /// between messages. If an exception is thrown, it is caught, Close runs again, and the
        /// method returns whatever result held before the throw, which is false if the base call
        /// never returned.
        /// </summary>
        protected override bool Log(string message, LoggingLevel messageLevel)
        {
            var result = false;

            try
            {
                Open(AppUtilities.GetAppName(SupportedApps.XpressLinkCloud), LogWrapFrequency.Monthly);
                result = base.Log(MaskSensitiveData(message), messageLevel);
                Close();
            }
            catch (Exception)
            {
                Close();
            }

            return result;
        }

        protected override string MaskSensitiveData(string message)
        {
            // Messages of 36 characters or fewer are returned unchanged.
            if (message.Length > 36)
            {
                // Non-encrypted api
                message = MaskSensitiveField(message, "AuthKey");
                message = MaskSensitiveField(message, "AcctNum");
                message = MaskSensitiveField(message, "Track");
                message = MaskSensitiveField(message, "ExpDate");

                // Original listener xml interface 
                message = MaskSensitiveField(message, "PinDataBlock");
                message = MaskSensitiveField(message, "Alias");

                // Encrypted xml api 
                message = MaskSensitiveField(message, "DeviceEncryptedData");
                message = MaskSensitiveField(message, "EncryptedData");
                message = MaskSensitiveField(message, "CardCode");

                // Encrypted response blobs from edge controls 
                message = MaskSensitiveField(message, "AcctEnrollmentKey");
                message = MaskSensitiveField(message, "GPMerchantID");
                message = MaskSensitiveField(message, "OfflineVoiceAuthNumber");

                // Unencrypted listener request blobs from edge controls
                message = MaskSensitiveField(message, "UserID");
                message = MaskSensitiveField(message, "Password");
                message = MaskSensitiveField(message, "ApplicationName");
                message = MaskSensitiveField(message, "ApplicationVersion");
                message = MaskSensitiveField(message, "ApplicationPassword");

                //XWebDebugInfo dll response information
                if (message.IndexOf("<NumberOfTerminals>") > -1 && message.IndexOf("</NumberOfTerminals>") > -1)
                {
                    var numberOfTidPairsIndex = message.IndexOf("<NumberOfTerminals>") +
                                                 "<NumberOfTerminals>".Length;
                    var numberOfTidPairsEndIndex = message.IndexOf("</NumberOfTerminals>");
                    var numberOfTidPairs = message.Substring(numberOfTidPairsIndex,
                                                              numberOfTidPairsEndIndex - numberOfTidPairsIndex);
                    int tidCount;
                    if (int.TryParse(numberOfTidPairs, out tidCount))
                    {
                        for (var i = 1; i <= tidCount; i++)
                        {
                            message = MaskSensitiveField(message, "AuthKey" + i);
                        }
                    }
                }

                message = MaskSensitiveField(message, "XWebAuthKey");

            }

            return message;
        }

        /// <summary>
        /// Every occurrence of each format is masked. Both formats write into the same builder, so
        /// the message keeps its length.
        /// </summary>
        private static string MaskSensitiveField(string message, string field)
        {
            var tokenIndex = -1;
            var masked = new StringBuilder(message);

            // Check XML format
            while (message.IndexOf("<" + field + ">", tokenIndex + 1) > -1)
            {
                tokenIndex = message.IndexOf("<" + field + ">", tokenIndex + 1) + field.Length + 2;
                var tokenEndIndex = message.IndexOf("</" + field + ">", tokenIndex);

                for (int i = tokenIndex; i < tokenEndIndex; i++)
                {
                    masked[i] = 'X';
                }
            }

            // Check posted format
            tokenIndex = -1;
            // Searches an upper-cased copy so case doesn't matter, then masks from just after the
            // colon up to the next CR, LF or space, or to the end of the message.
            while (message.ToUpper().IndexOf("/" + field.ToUpper() + ":", tokenIndex + 1) > -1)
            {
                tokenIndex = message.ToUpper().IndexOf("/" + field.ToUpper() + ":", tokenIndex + 1) + field.Length + 2;
                for (int i = tokenIndex; i < message.Length; i++)
                {
                    if (message[i] != '\r' && message[i] != '\n' && message[i] != ' ')
                    {
                        masked[i] = 'X';
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return masked.ToString();
        }
    }
}
