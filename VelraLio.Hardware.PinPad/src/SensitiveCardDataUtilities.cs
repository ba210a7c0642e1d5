using System;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad
{
    internal class SensitiveCardDataUtilities
    {
        private const int GiftCardMinLength = 7;
        private const int GiftCardMaxLength = 19;

        public static bool IsValidAccountNumber(SensitiveString account, bool doMod10Check)
        {
            // Rejects the account if Trim changes its length, if it contains an apostrophe or
            // starts with "B", if its length is outside 13 to 19, or if any character is not a
            // digit. A null account throws and returns false.
            var nTotal = 0;

            try
            {
                // is the card clean? that is any spaces, semi-colons etc on the raw data
                if (account.Length != account.Trim().Length)
                    return false;

                if (account.Contains("'"))		// something weird going on with this card - only seen on Slot card
                {		// this usually just indicates the end of the data - usually ends with ' or followed by ', but is not always
                    return false;
                }
                if (account.StartsWith("B"))		// something weird going on with this card - only seen on MasterCards (no idea why this breaks the algorithm)
                {
                    return false;
                }

                // is the card's Primary Account Number (PAN) valid
                if (!IsValidAccountLength(account))
                    return false;

                // is the account number all numbers? if not then must not be valid.
                // happened with Zmag and PIN cards coming out with letters in the account
                for (var nPos = 0; nPos < account.Length; nPos++)
                {
                    short check;
                    if (!short.TryParse(Convert.ToString(account[nPos]), out check))
                        return false;

                }

                // is the account valid via Luhn check (extra param done to allow some cards to be accepted even if fail for certain reasons telecheck QA)
                if (!doMod10Check)
                    return true;

                // ModuLus 10
                var somethingIsOdd = account.Length % 2 == 0;


                for (var nPos = 0; nPos < account.Length; nPos++)
                {
                    var nDigit = Convert.ToInt32(Convert.ToString(account[nPos]));
                    if (nDigit < 0)
                        return false;

                    if ((nPos + 1) % 2 == 0)         // 0 based always start at 0 - even places should be doubled
                    {
                        if (somethingIsOdd)
                            nTotal += nDigit;
                        else
                            nTotal += AddDigits(nDigit);
                    }
                    else
                    {                            // these are uneven places - don't double - easy to add
                        if (somethingIsOdd)
                            nTotal += AddDigits(nDigit);
                        else
                            nTotal += nDigit;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return (nTotal % 10 == 0);
        }

        /// <summary>
        /// Checks if the length of the input account is of a valid length.
        /// Valid length is within the range from 13 to GiftCardMaxLength
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool IsValidAccountLength(SensitiveString account)
        {
            if (account == null)
                return false;
            account.Replace(" ", string.Empty);
            // Accepts 13 to 19 characters inclusive. A 12-digit account fails and a 19-digit one
            // passes.
            return (account.Length >= 13 && account.Length < GiftCardMaxLength + 1);
        }


        // used in mod10 check
        private static int AddDigits(int nNum)
        {
            // Doubles the digit, then sums the digits of the result, for example 8 becomes 16 and
            // then 7. The sign is ignored.
            var nTotal = 0;
            nNum = Math.Abs(nNum);
            var sDigits = Convert.ToString(nNum * 2);
            for (var nPos = 0; nPos < sDigits.Length; nPos++)
            {
                nTotal += Convert.ToInt32(Convert.ToString(sDigits[nPos]));
            }
            return nTotal;
        }
    }
}
