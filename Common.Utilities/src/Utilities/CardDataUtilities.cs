using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Common.Utilities.Utilities
{
    [ComVisible(false)]
    internal static class CardDataUtilities
    {
        private const int GiftCardMinLength = 7;
        private const int GiftCardMaxLength = 19;

        /// <summary>
        ///     Calculates card type.
        /// </summary>
        /// <param name="account">raw card number</param>
        /// <returns>Card type as a string.</returns>
        public static string GetAccountTypeName(string account)
        {
            string sReturn;
            int iAcctType;

            try
            {
                if (string.IsNullOrEmpty(account)) return "Unknown";

                //If we have no card number we have a problem.
                if (account.Length < 13) return "Unknown";

                //If the 2nd character is an X the number is masked and non-guessable.
                if (account[1] == 'X') return "Unknown";

                //Calculations per Visa documents that give card number prefix.
                //    http://usa.visa.com/download/merchants/bulletin_credit_identificaiton_feb2008.pdf
                //Check for Mastercard
                iAcctType = Convert.ToInt32(account.Substring(0, 2));
                // Order matters here. Earlier, broader checks win, so 601104 must be tested before
                // 6011 or it would report Discover. Non-digit prefixes throw and give "Unknown".
                if ((iAcctType >= 50 && iAcctType <= 55))
                    return "MasterCard"; //     Range 50 - 55

                iAcctType = Convert.ToInt32(account.Substring(0, 4));
                if ((iAcctType >= 2221 && iAcctType <= 2720))
                    return "MasterCard"; // Range 2221 - 2720

                //Check for Visa
                if (Convert.ToInt32(account.Substring(0, 1)) == 4) return "Visa"; //Range starts with 4

                //Check for American Express
                if (Convert.ToInt32(account.Substring(0, 2)) == 34)
                    return "American Express"; //Range starts with 34

                if (Convert.ToInt32(account.Substring(0, 2)) == 37)
                    return "American Express"; //Range starts with 37

                //Check for Paypal
                if (Convert.ToInt32(account.Substring(0, 6)) == 601104) return "PayPal"; //Range is only for 601104

                //Check for Discover        
                if (Convert.ToInt32(account.Substring(0, 4)) == 6011) return "Discover"; //Range starts with 6011
                //3 possible Discover ranges:

                //65 xx xx xx xx xx
                if (Convert.ToInt32(account.Substring(0, 2)) == 65) return "Discover"; //Range starts with 65

                //622126 - 622925
                if (Convert.ToInt32(account.Substring(0, 3)) == 622) return "Discover"; //Range starts with 622     

                //Check for Diners
                iAcctType = Convert.ToInt32(account.Substring(0, 3));
                if ((iAcctType >= 300 && iAcctType <= 305))
                    return "Diners"; //Range starts with 300, 301, 302, 303, 304, 305

                // Prefix 36 is reported as MasterCard, not Diners.
                if (Convert.ToInt32(account.Substring(0, 2)) == 36) return "MasterCard"; //Range starts with 36
                if (Convert.ToInt32(account.Substring(0, 2)) == 38) return "Diners"; //Range starts with 38

                //Check for JCB
                iAcctType = Convert.ToInt32(account.Substring(0, 4));
                return iAcctType >= 3528 && iAcctType <= 3589 ? "JCB" : "Unknown"; 
            }
            catch
            {
                sReturn = "Unknown";
            }
            return sReturn;
        }

        /// <summary>
        /// Doubles a digit and adds the digits of the result. For example, 7 becomes 14, which
        /// gives 1+4 = 5.
        /// </summary>
        private static int AddDigits(int nNum)
        {
            var nRtn = 0;
            var strNum = Convert.ToString(nNum*2);//For Every Other Digit, Double it
            for (var i = 0; i < strNum.Length; i++)
            {
                nRtn += Convert.ToInt32(Convert.ToString(strNum[i])); // Add the individual digits together
            }
            return nRtn;
        }

        /// <summary>
        ///     Checks that the account has no surrounding spaces, quotes or a leading B, has the minimum length
        ///     and contains digits only, then optionally conducts the Mod 10 calculation to determine validity of account number.
        /// </summary>
        /// <param name="account"></param>
        /// <param name="doMod10Check"></param>
        /// <returns></returns>
        public static bool IsValidAccountNumber(string account, bool doMod10Check)
        {
            int nRtn;
            try
            {
                // Leading or trailing spaces fail here. Internal spaces are removed by
                // IsValidAccountLength, which updates the local copy through ref.
                if ((account.Length != account.Trim().Length)) return false;
                if (account.Contains("'")) return false;
                if (account.StartsWith("B")) return false;
                if (!IsValidAccountLength(ref account)) return false;

                //Check for character in string and return false if something is found
                foreach (var i in account)
                {
                    short sTryParse;
                    if (!short.TryParse(Convert.ToString(i), out sTryParse))
                    {
                        return false;
                    }
                }

                if (!doMod10Check)
                {
                    return true;
                }

                {
                    // Luhn check. Doubling starts from the rightmost digit's neighbour, so which
                    // index gets doubled depends on whether the length is even. For example,
                    // 4111111111111111 sums to 30, which passes.
                    var isTheLengthEven = account.Length%2 == 0;

                    //Add the Current Card's Totals
                    nRtn = 0;
                    for (var i = 0; i < account.Length; i++)
                    {
                        var nCurrI = Convert.ToInt32(Convert.ToString(account[i]));
                        if (nCurrI < 0) return false;

                        if ((i + 1)%2 == 0)
                        {
                            // Check for modulus                   
                            if (isTheLengthEven)
                                nRtn += nCurrI;
                            else
                                nRtn += AddDigits(nCurrI);
                        }
                        else
                        {
                            if (isTheLengthEven)
                                nRtn += AddDigits(nCurrI);
                            else
                                nRtn += nCurrI;
                        }
                    }

                    //If it conforms we will say it is a real card.
                    return nRtn%10 == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidMaskedAccountNumber(string account)
        {
            if (!IsValidAccountLength(ref account))
            {
                return false;
            }
                        
            // Valid only if the text already equals one of the two mask layouts, meaning the right
            // digits are shown and X fills the rest.
            return account == MaskForLookup(account) || account == MaskForReceipt(account);
        }

        public static bool IsValidAccountLength(ref string account)
        {
            if (account == null) return false;
            account = account.Replace(" ", string.Empty);
            return account.Length >= 13;
        }

        /// <summary>
        ///     Validates expiration date.
        /// </summary>
        /// <param name="expiration">MMYY format</param>
        /// <returns>true if valid false if not.</returns>
        public static bool IsValidMMYYExp(string expiration)
        {
            try
            {
                if (expiration.Length != 4)
                    return false;

                var strMonth = StringUtilities.Left(expiration, 2);
                var strYear = StringUtilities.Right(expiration, 2);

                int iMonth;
                if (!int.TryParse(strMonth, out iMonth))
                    return false;

                int iYear;
                if (!int.TryParse(strYear, out iYear))
                    return false;

                // month between 1 and 12
                if (iMonth < 1 || iMonth > 12)
                    return false;

                var iCurrentMonth = DateTime.Now.Month; //1-12
                // Two-digit year arithmetic assumes years from 2000 to 2099. A card stays valid
                // through its expiry month.
                var iCurrentYear = DateTime.Now.Year - 2000; //2013-2000 = 13 (2 digit year)


                //not good enough to compare year only we must take month into account
                if (iCurrentYear > iYear) return false;

                //if year is the same then check to see if the month is still valid
                if (iCurrentYear == iYear && iCurrentMonth > iMonth)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Checks for counterfeit XpressCheck IDs.
        /// </summary>
        /// <param name="acct"></param>
        /// <returns></returns>
        public static bool IsValidXCAccountID(string acct)
        {
            if (acct == null) return false;
            return (acct.Length >= 3 && acct.StartsWith("XA"));
        }

        public static bool IsValidGiftAccount(string account)
        {
            // Gift numbers are 7 to 19 digits. UInt64 parsing covers the digit check, though at 19
            // digits anything above the UInt64 maximum fails.
            if (account == null || account.Length < GiftCardMinLength || account.Length > GiftCardMaxLength)
            {
                return false;
            }
            if (String.IsNullOrEmpty(account))
                return false;

            UInt64 temp;
            return UInt64.TryParse(account, out temp);
        }

        /// <summary>
        /// Shows only the last four characters. For example, 4111111111111111 becomes
        /// XXXXXXXXXXXX1111.
        /// </summary>
        public static string MaskForReceipt(string account)
        {
            var maskedAccount = string.Empty;
            for (var i = 0; i < account.Length; i++)
            {
                if (i < account.Length - 4)
                {
                    maskedAccount += "X";
                }
                else
                {
                    maskedAccount += account[i];
                }
            }
            return maskedAccount;
        }

        /// <summary>
        /// Keeps the first six and last four characters. For example, 4111111111111111 becomes
        /// 411111XXXXXX1111.
        /// </summary>
        public static string MaskForLookup(string account)
        {
            var maskedAccount = string.Empty;
            for (var i = 0; i < account.Length; i++)
            {
                if (i <= 5 || i >= account.Length - 4)
                {
                    maskedAccount += account[i];
                }
                else
                {
                    maskedAccount += "X";
                }
            }
            return maskedAccount;
        }

        public static bool IsEmvServiceCode(string serviceCode)
        {
            if (!String.IsNullOrEmpty(serviceCode))
            {
                // Service codes that start with 2 or 6 mark a chip card.
                if (serviceCode.StartsWith("2") || serviceCode.StartsWith("6"))
                    return true;
            }

            return false;
        }

        public static bool IsAidAllowedforDebitSale(string aid)
        {
            if (String.IsNullOrEmpty(aid))
                return false;

            var listDebitAids = new List<string>
            {
                "A0000000980840", //Ingenico AID for Debit
                "A0000000042203", //ISIS AID for Debit
                "A0000001524010", //Discover Pulse AID 
                "A0000006200620", //Discover Debit AID
                "A000000333010108", //UPI Debit AID
                "A0000002771010", //Interlink Debit
                "A0000000043060"  //Maestro Debit
            };

            // This is a substring match, so a longer AID that contains one of these values also
            // counts.
            return listDebitAids.FindIndex(x => aid.Contains(x)) >= 0; 
        }
    }
}
