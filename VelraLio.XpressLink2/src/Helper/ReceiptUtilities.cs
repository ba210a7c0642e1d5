using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Transactions.Helper;

namespace VelraLio.XpressLink2.Helper
{
    internal static class ReceiptUtilities
    {
        public static string GetMerchantId(string paramTranType)
        {
            var device = new PinPadDevice2();
            var result = false;
            var merchantId = string.Empty;
            bool isWirelessAVLPinPad;
            device.SupportsFeature(Features.WirelessDataProtociolType6, out isWirelessAVLPinPad);
            bool isWirelessType2;
            device.SupportsFeature(Features.WirelessDataProtociolType2, out isWirelessType2);
            // Only a pinpad reporting both wireless protocol features takes this path. The
            // transaction type is ignored here, and the returned text may contain embedded
            // newlines for receipt layout.
            if (isWirelessAVLPinPad && isWirelessType2)
            {
                device.SupportsFeature(Features.DeviceMid, out result);
                if (result)
                {
                    device.GetDeviceMid(out merchantId);
                }
                else
                {
                    if(LibraryManager.Parameters.ContainsKey("XWEBID") && LibraryManager.Parameters.ContainsKey("XWEBTERMINALID"))
                    {
                        // With XWEBID "123" and XWEBTERMINALID "45", this gives "\nOFFLINE TID
                        // UNAVAIL:\nEGW123.45".
                        merchantId = $"\nOFFLINE TID UNAVAIL:\nEGW{LibraryManager.Parameters["XWEBID"]}.{LibraryManager.Parameters["XWEBTERMINALID"]}";
                    }
                    else
                    {
                        merchantId ="OFFLINE TID UNAVAIL";
                    }
                }
                return merchantId;
            }

            // The comparison uses ToUpper, so the type matches in any case. A null paramTranType
            // throws here. Any type not in this list, including empty, falls through to the credit
            // MID.
            if (paramTranType.ToUpper() == "DEBITSALE"
                || paramTranType.ToUpper() == "DEBITRETURN"
                || paramTranType.ToUpper() == "DEBITSALEVOID"
                || paramTranType.ToUpper() == "DEBITRETURNVOID"
                || paramTranType.ToUpper() == "DEBITSALE")
            {
                device.SupportsFeature(Features.DeviceMid, out result);
                if (result)
                {
                    device.GetDeviceMid(out merchantId);
                }
            }
            else
            {
                device.SupportsFeature(Features.DeviceCreditMid, out result);
                if (result)
                {
                    device.GetDeviceCreditMid(out merchantId);
                }
            }
            // Stays empty when the device lacks the matching MID feature.
            return merchantId;
        }

        public static string GetCurrencyCodeIndicator()
        {
            var device = new PinPadDevice2();
            var result = false;
            var codeIndicator = "";
            // The currency is "CAD" only when the device reports DCC. Otherwise it is an empty
            // string, not a default currency.
            device.SupportsFeature(Features.DCC, out result);
            if (result)
            {
                codeIndicator = "CAD";
            }
            return codeIndicator;
        }

        private static bool ValidLanguage(string language)
        {
            if (string.IsNullOrEmpty(language)) return false;
            if (language.ToUpper() == "ENGLISH" || language.ToUpper() == "FRENCH") { return true; }
            return false;
        }

        /** 
         * Pading Language NOTE: There is three scenarios:
         * 1.     Client ask for specific language by pass "LANGUAGE" parameter, then XL2 will print report in ask language.
         * 2.     Pinpad do not ask for specific language, then XL2 will print report in default language pass from USD in "defaultLanguage" inparameter;
         * 3.     Also, client can ask for default laguage directly, eg: defaultLanguage= FrenchLanguage; Then XL2 will print report in French.
         */
        public static string GetReceiptLanguage()
        {
            var language = "";
            var defaultLanguage = "";
            // The LANGUAGE result from the device wins over the DEFAULTLANGUAGE parameter. Any
            // value other than ENGLISH or FRENCH, in any case, is skipped, and ENGLISH is the
            // final fallback.
            language = LibraryManager.Results.GetResult("LANGUAGE").ToString();
            if (LibraryManager.Parameters.ContainsKey("DEFAULTLANGUAGE"))
            {
                defaultLanguage = LibraryManager.Parameters["DEFAULTLANGUAGE"];
            }
            // The value is returned in its original case, so "french" comes back lowercase.
            if (ValidLanguage(language)) { return language; }
            if (ValidLanguage(defaultLanguage)) { return defaultLanguage; }
            return "ENGLISH";
        }

        public static string ConvertXL2DateTimeToReceiptDateTime(string dateTime)
        {
            // Only the exact 17-character form "MM/DD/YY hh:mm:ss" is converted. Any other length,
            // including null or empty, is returned unchanged.
            if (string.IsNullOrEmpty(dateTime) || dateTime.Length != 17)
            {
                return dateTime;
            }
            // The century is fixed to 20xx. For example, "03/15/24 09:05:07" becomes "2024-03-15
            // 09:05:07".
            var year = "20" + dateTime.Substring(6, 2);
            var month = dateTime.Substring(0, 2);
            var day = dateTime.Substring(3, 2);
            var hour = dateTime.Substring(9, 2);
            var minute = dateTime.Substring(12, 2);
            var second = dateTime.Substring(15, 2);
            return year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
        }
        public static string ConvertReceiptTag(string tag, ReceiptType alterationType)
        {
            // Return the default tag since no alterations are required
            if (alterationType == ReceiptType.Standard)
            {
                return tag;
            }
            // Replace the first occurence of string "Receipt", insert the population type at the end of it.
            if (tag.Contains("Receipt"))
            {
                // Replace changes every occurrence, not just the first. The mixed-case form is
                // tried before the uppercase one, so a tag containing both only alters "Receipt".
                return tag.Replace("Receipt", $"{"Receipt"}{alterationType}");
            }
            
            // Replace the first occurence of string "RECEIPT", insert the population type at the end of it.
            if (tag.Contains("RECEIPT"))
            {
                return tag.Replace("RECEIPT", $"{"RECEIPT"}{alterationType.ToString().ToUpper()}");
            }
            return tag;
        }
    }
}
