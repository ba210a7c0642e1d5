/*
 * Parses raw magnetic-stripe swipes, encrypted reader output and keyed account numbers into card
 * fields such as account, name, expiration, service code and language. ParseTrackData is the entry
 * point. It normalizes the input and strips or rejects error tracks. For secure-reader swipes it
 * extracts the masked track text with a reader-specific parser and keeps the raw swipe in
 * TrackData and EncryptedDeviceTrackData. The text is then classified by GetTrackFormat, checked
 * by IsValidTrackData, and handed to the track 1, track 2, gift or keyed parsers, which write the
 * public properties directly. ParseTrackData clears every field before returning any result other
 * than Success.
 */
using System;
using System.Runtime.InteropServices;

using Common.Utilities.Helper;
using Common.Utilities.Utilities;

namespace Common.Utilities.Security.Data
{
    /// <summary>
    /// Holds card data and parses swipes and keyed entries into it.
    /// </summary>
    [Guid("F0AEBED6-6750-4E17-ABD7-1FE7FBFD1A40")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CardData : ICardData
    {
        /// <summary>
        /// Secure reader helper that recognizes encrypted swipes and reports their reader type and
        /// prefix. Only the parameterized constructor and CardDataInit create it, so one of them
        /// must run before ParseTrackData; otherwise the null reference inside the try ends the
        /// parse with the Exception result.
        /// </summary>
        private SecureCardReader _secureMSR;

        #region Public Members

        public string Account { get; set; }

        public string AccountTypeName {
            // Derived on every read from the current Account, so it follows whatever the last
            // parse or assignment left there.
            get { return CardDataUtilities.GetAccountTypeName(Account); }
        }

        public string CVV { get; set; }

        public string EncryptedDeviceTrackData { get; set; }

        public string ExpirationMonth { get; set; }

        public string ExpirationYear { get; set; }

        public string Language { get; set; }

        public string Name { get; set; }

        public string ServiceCode { get; set; }

        public string TrackData { get; set; }

        public string Track1 { get; set; }

        public string Track2 { get; set; }

        /// <summary>
        /// Sentinels as this parser uses them: '%' starts track 1 and 'B' follows it, ';' starts
        /// track 2, '?' ends either track, '^' separates account, name and expiration on track 1,
        /// and '=' separates account and expiration on track 2.
        /// </summary>
        const string Track1StartDelimiter = "%";

        const string Track1FormatDelimiter = "B";

        const string Track2StartDelimiter = ";";

        const string EndDelimiter = "?";

        const string NameDelimiter = "^";

        const string ExpirationDelimiter = "=";

        /// <summary>
        /// Separates the secure-reader prefix and encrypted segments from the track text; it is
        /// stripped before format detection so it never reaches the track parsers.
        /// </summary>
        const char PipeChar = '|';

        /// <summary>
        /// Used only by IsValidAccountNumber; it does not affect ParseTrackData, where keyed
        /// entries are always checked without mod 10.
        /// </summary>
        public bool DoMod10Check { get; set; }

        /// <summary>
        /// The validation properties below read this value, not Account, so callers must set it
        /// before reading them.
        /// </summary>
        public string AccountToValidate { get; set; }

        /// <summary>
        /// Determines whether [is valid account number].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is valid account number]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidAccountNumber {
            get { return CardDataUtilities.IsValidAccountNumber(AccountToValidate, DoMod10Check); }
        }

        /// <summary>
        /// Determines whether [is valid gift account].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is valid gift account]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidGiftAccount {
            get { return CardDataUtilities.IsValidGiftAccount(AccountToValidate); }
        }

        /// <summary>
        /// Determines whether [is valid masked account number].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is valid masked account number]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidMaskedAccountNumber {
            get { return CardDataUtilities.IsValidMaskedAccountNumber(AccountToValidate); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardData" /> class.
        /// </summary>
        public CardData() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardData" /> class.
        /// </summary>
        /// <param name="model">The security model.</param>
        /// <param name="pw">The pw.</param>
        public CardData(SecurityModel model, string pw)
        {
            // Authentication and verification come before the reader is created, so an exception
            // here leaves _secureMSR null.
            SensitiveData.Authenticate(model, pw);
            SensitiveData.Verify();

            _secureMSR = new SecureCardReader();
        }

        /// <summary>
        /// Performs the same setup as the parameterized constructor, but returns false on any
        /// exception instead of throwing, which makes it usable after the default constructor.
        /// </summary>
        public bool CardDataInit(SecurityModel model, string pw)
        {
            try
            {
                SensitiveData.Authenticate(model, pw);
                SensitiveData.Verify();

                _secureMSR = new SecureCardReader();

                return true;
            }
            catch(Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Every field is set to empty rather than null, so later Contains, Length and Replace
            // calls on these properties stay valid after a failed parse.
            Account = string.Empty;
            CVV = string.Empty;
            EncryptedDeviceTrackData = string.Empty;
            ExpirationMonth = string.Empty;
            ExpirationYear = string.Empty;
            Language = string.Empty;
            Name = string.Empty;
            ServiceCode = string.Empty;
            TrackData = string.Empty;
            Track1 = string.Empty;
            Track2 = string.Empty;
        }

        /// <summary>
        /// Parses a swipe or a keyed entry into the card fields.
        /// </summary>
        /// <param name="swipe">The swipe or keyed account.</param>
        /// <param name="allowErrorTrack">if set to <c>true</c> error tracks are removed instead of rejected.</param>
        public CardDataParseResult ParseTrackData(string swipe, bool allowErrorTrack)
        {
            // Verify runs outside the try, so a failure here propagates to the caller instead of
            // becoming the Exception result.
            SensitiveData.Verify();
            // Clearing first means no value from an earlier parse survives, even if this parse
            // succeeds with only some fields filled.
            Clear();
            try
            {
                swipe = swipe.Replace("\r", string.Empty);
                swipe = swipe.Replace("\n", string.Empty);
                if (!CardDataUtilities.IsValidXCAccountID(swipe))
                {
                    // Uppercasing lets the later "%M" to "%B" replacements and the error-track
                    // checks match lowercase input; strings accepted by IsValidXCAccountID keep
                    // their case.
                    swipe = swipe.ToUpper();
                }
                // An error track is a start sentinel followed by "E?"; with allowErrorTrack the
                // bad tracks are removed and parsing continues on whatever remains, for example
                // "%E?;123=4567?" becomes ";123=4567?".
                if (swipe.Contains("%E?") || swipe.Contains(";E?") || swipe.Contains("+E?"))
                {
                    if (!allowErrorTrack)
                    {
                        return ClearAndReturnResult(CardDataParseResult.ErrorTrackDetected);
                    }
                    swipe = swipe.Replace("%E?", string.Empty);
                    swipe = swipe.Replace(";E?", string.Empty);
                    swipe = swipe.Replace("+E?", string.Empty);
                }

                CardDataParseResult result;
                // The reader type that this check detects is what SecureMSRTypeFromSwipe and IsHID
                // report in the branches below.
                if (_secureMSR.IsSecureCardReaderSwipe(swipe))
                {
                    string maskedTrackData;
                    if (_secureMSR.IsHID == true)
                    {
                        result = ParseSecureHIDTrack1Track2Info(swipe, out maskedTrackData);
                    }
                    else
                    {
                        switch (_secureMSR.SecureMSRTypeFromSwipe)
                        {
                            case SecureCardReader.SecureCardReaderType.None:
                                // A secure swipe with no reader type is treated as a failure; the
                                // throw lands in the catch below and yields the Exception result.
                                throw new ArgumentNullException();
                            case SecureCardReader.SecureCardReaderType.SecureMagKBE:
                                result = ParseSecureMagKBETrack1Track2Info(swipe, out maskedTrackData);
                                break;
                            case SecureCardReader.SecureCardReaderType.DynaMagKBE:
                                result = ParseDynaMagKBETrack1Track2Info(swipe, out maskedTrackData);
                                break;
                            case SecureCardReader.SecureCardReaderType.IPADSecureKBE:
                                result = ParseMagTekIpadKBETrack1Track2Info(swipe, out maskedTrackData);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    if (result != CardDataParseResult.Success)
                    {
                        return ClearAndReturnResult(result);
                    }

                    // TrackData always starts with the reader prefix and a pipe, whether or not
                    // the swipe already carried them.
                    TrackData = _secureMSR.IsSwipeHasSecureCardPrefix(swipe)
                                    ? swipe
                                    : _secureMSR.SecureMSRPrefix + PipeChar + swipe;

                    // For IPADSecureHID only the part up to and including the last pipe is kept,
                    // so the text after that pipe is left out of EncryptedDeviceTrackData.
                    EncryptedDeviceTrackData = _secureMSR.SecureMSRTypeFromSwipe != SecureCardReader.SecureCardReaderType.IPADSecureHID
                                                   ? TrackData
                                                   : StringUtilities.Left(TrackData, TrackData.LastIndexOf(PipeChar) + 1);
                    // From here on the masked text replaces the swipe, so format detection and
                    // field parsing see ordinary sentinels. This assignment must come after
                    // EncryptedDeviceTrackData is set, because the two-track parser reads it.
                    swipe = maskedTrackData;
                }
                else
                {
                    // Plain swipes are stored without pipes, matching the text the parsers below
                    // receive.
                    TrackData = swipe.Replace(PipeChar.ToString(), string.Empty);
                }

                swipe = swipe.Replace(PipeChar.ToString(), string.Empty);
                TrackFormatType trackFormat = GetTrackFormat(swipe);
                result = IsValidTrackData(swipe, trackFormat);
                if (result != CardDataParseResult.Success)
                {
                    return ClearAndReturnResult(result);
                }

                switch (trackFormat)
                {
                    case TrackFormatType.Track1Then2:
                    case TrackFormatType.Track2Then1:
                        result = GetTrack1AndTrack2Info(swipe, trackFormat);
                        break;
                    case TrackFormatType.Track1:
                        result = GetTrack1Info(swipe);
                        break;
                    case TrackFormatType.Track2:
                        result = GetTrack2Info(swipe);
                        break;
                    case TrackFormatType.TrackCC:
                        result = GetKeyedCardNum(swipe);
                        // Keyed card numbers are not track data, so TrackData is emptied even on
                        // success.
                        TrackData = string.Empty;
                        break;
                    case TrackFormatType.TrackGift:
                        result = GetGiftCardAccount(swipe);
                        break;
                }
                if (result != CardDataParseResult.Success)
                {
                    return ClearAndReturnResult(result);
                }
                return CardDataParseResult.Success;
            }
            catch
            {
                return ClearAndReturnResult(CardDataParseResult.Exception);
            }
        }

        /// <summary>
        /// Defines the possible name and track parsing status conditions.
        /// </summary>
        [ComVisible(true)]
        public enum CardDataParseResult
        {
            /// <summary>
            /// The only value that leaves the card fields populated.
            /// </summary>
            Success,
            /// <summary>
            /// Error Track Detected
            /// </summary>
            ErrorTrackDetected,
            /// <summary>
            /// There was an unknown exception
            /// </summary>
            Exception,
            /// <summary>
            /// One of more track sentinels is missed
            /// </summary>
            MissingTrackSentinel,
            /// <summary>
            /// A given track had no data
            /// </summary>
            MissingTrackData,
            /// <summary>
            /// Returned by the secure-reader parsers when their extraction produces an empty
            /// string.
            /// </summary>
            NoTrackDataInEncryptedSwipe,
            /// <summary>
            /// More than one given track
            /// </summary>
            MoreThanOneGivenTrack,
            /// <summary>
            ///   Data before start sentinel
            /// </summary>
            DataBeforeStartSentinel,
            /// <summary>
            ///   Data after end sentinel
            /// </summary>
            DataAfterEndSentinel,
            /// <summary>
            ///   Data between tracks
            /// </summary>
            DataBetweenTracks,
            /// <summary>
            ///   Unknown track format
            /// </summary>
            UnknownTrackFormat,
            /// <summary>
            ///   Track1 and Track2 account numbers don't match
            /// </summary>
            AccountNumbersDifferentOnTracks,
            /// <summary>
            ///   Not a valid Gift card account
            /// </summary>
            InvalidGiftAccount,
            /// <summary>
            ///   Not a valid manually keyed CC account
            /// </summary>
            InvalidManuallyKeyedEntry
        }

        /// <summary>
        /// The shape of the input as guessed by GetTrackFormat, which selects both the validation
        /// rules and the parser.
        /// </summary>
        private enum TrackFormatType
        {
            Track1Then2,
            Track2Then1,
            Track1,
            Track2,
            TrackGift,
            TrackCC
        }

        /// <summary>
        /// Used on failure paths so that a partly filled parse never leaves stale fields behind.
        /// </summary>
        private CardDataParseResult ClearAndReturnResult(CardDataParseResult result)
        {
            Clear();
            return result;
        }

        private CardDataParseResult ParseSecureHIDTrack1Track2Info(string sSwipe, out string maskedTrackData)
        {
            maskedTrackData = string.Empty;
            // With no pipe, LastIndexOf gives -1, so the index is 0 and the result stays empty,
            // which yields NoTrackDataInEncryptedSwipe.
            var iMaskedTrackDataIndex = sSwipe.LastIndexOf(PipeChar) + 1;
            if(iMaskedTrackDataIndex > 0) maskedTrackData = sSwipe.Substring(iMaskedTrackDataIndex);
            if (_secureMSR.SecureMSRTypeFromSwipe == SecureCardReader.SecureCardReaderType.SecureMagHID)
            {
                // For SecureMagHID the masked text marks sentinels with asterisks; "%*" becomes
                // "%B", "?*" becomes "?" and "*;" becomes ";", so the normal track parsers can
                // read it.
                maskedTrackData = maskedTrackData.Replace("%*", Track1StartDelimiter + Track1FormatDelimiter);
                maskedTrackData = maskedTrackData.Replace("?*", EndDelimiter);
                maskedTrackData = maskedTrackData.Replace("*;", Track2StartDelimiter);
            }
            return maskedTrackData != string.Empty ? CardDataParseResult.Success : CardDataParseResult.NoTrackDataInEncryptedSwipe;
        }

        private CardDataParseResult ParseSecureMagKBETrack1Track2Info(string sSwipe, out string maskedTrackData)
        {
            maskedTrackData = string.Empty;

            // The masked text begins after a fixed 16 characters, counted after the prefix and
            // pipe when the swipe starts with them. For example, a three-character prefix plus the
            // pipe moves the start to 20.
            int iStartIndexOfTrackData = 16;
            if (sSwipe.StartsWith(_secureMSR.SecureMSRPrefix + "|"))
            {
                //MagTek HID type also adds "|" for some reason so we should consider it
                iStartIndexOfTrackData = (_secureMSR.SecureMSRPrefix + "|").Length + 16;
            }
            int pair2 =
                StringUtilities.GetPos(sSwipe, "?", 2);
            // If GetPos finds nothing, the first '?' is used as the end instead.
            if (pair2 == -1)
            {
                pair2 = sSwipe.IndexOf('?');
            }
            // Only when the end sentinel lies at or after the start is anything cut; the cut
            // includes that '?', and otherwise the result stays empty.
            if (pair2 >= iStartIndexOfTrackData)
            {
                maskedTrackData = sSwipe.Substring(iStartIndexOfTrackData, pair2 - iStartIndexOfTrackData + 1);
            }
            // The same asterisk-to-sentinel rewrites as the HID parser apply here.
            maskedTrackData = maskedTrackData.Replace("%*", Track1StartDelimiter + Track1FormatDelimiter);
            maskedTrackData = maskedTrackData.Replace("?*", EndDelimiter);
            maskedTrackData = maskedTrackData.Replace("*;", Track2StartDelimiter);
            return maskedTrackData != string.Empty ? CardDataParseResult.Success : CardDataParseResult.NoTrackDataInEncryptedSwipe;
        }

        private CardDataParseResult ParseDynaMagKBETrack1Track2Info(string sSwipe, out string maskedTrackData)
        {
            maskedTrackData = string.Empty;

            // The masked text runs from just after the optional prefix and pipe (or from index 0)
            // to the last '?', inclusive. A '?' before that start makes Substring throw, and
            // ParseTrackData turns that into the Exception result.
            int iStartIndexOfTrackData = (sSwipe.StartsWith(_secureMSR.SecureMSRPrefix + "|")) ? (_secureMSR.SecureMSRPrefix + "|").Length : 0;
            int iEndIndexOfTrackData = sSwipe.LastIndexOf('?');

            if (iEndIndexOfTrackData >= 0)
            {
                maskedTrackData = sSwipe.Substring(iStartIndexOfTrackData, iEndIndexOfTrackData - iStartIndexOfTrackData + 1);
            }
            return maskedTrackData != string.Empty ? CardDataParseResult.Success : CardDataParseResult.NoTrackDataInEncryptedSwipe;
        }

        private CardDataParseResult ParseMagTekIpadKBETrack1Track2Info(string sSwipe, out string maskedTrackData)
        {
            maskedTrackData = string.Empty;

            // The text after the first "6~" up to the next pipe is taken; because the pipe index
            // is relative to the start, it also serves as the length.
            int iStartIndexOfTrackData = (sSwipe.IndexOf("6~") >= 0) ? sSwipe.IndexOf("6~") + 2 : -1;
            int iEndIndexOfTrackData = (iStartIndexOfTrackData >= 0) ? sSwipe.Substring(iStartIndexOfTrackData).IndexOf(PipeChar) : -1;

            if (iEndIndexOfTrackData >= 0 && iStartIndexOfTrackData >= 0)
            {
                maskedTrackData = sSwipe.Substring(iStartIndexOfTrackData, iEndIndexOfTrackData);
            }

            // The text after "7~" up to its next pipe is appended to the first segment, so the
            // masked result can hold two tracks back to back.
            iStartIndexOfTrackData = (sSwipe.IndexOf("7~") >= 0) ? sSwipe.IndexOf("7~") + 2 : -1;
            iEndIndexOfTrackData = (iStartIndexOfTrackData >= 0) ? sSwipe.Substring(iStartIndexOfTrackData).IndexOf(PipeChar) : -1;

            if (iEndIndexOfTrackData >= 0 && iStartIndexOfTrackData >= 0)
            {
                maskedTrackData += sSwipe.Substring(iStartIndexOfTrackData, iEndIndexOfTrackData);
            }

            // Rewrites a track 1 that starts "%M" into the "%B" form that GetTrack1Info expects.
            maskedTrackData = maskedTrackData.Replace("%M", "%B");
            return maskedTrackData != string.Empty ? CardDataParseResult.Success : CardDataParseResult.NoTrackDataInEncryptedSwipe;
        }

        private static TrackFormatType GetTrackFormat(string swipe)
        {
            // The checks run in order. With both '%' and ';' present, the earlier one decides, so
            // "%B...?;...?" is Track1Then2. Otherwise '^' means Track1, '=' means Track2, a
            // leading ';' with a '?' means TrackGift (for example ";123456?"), and anything else,
            // such as "123456", is a keyed card number.
            if (swipe.Contains(Track1StartDelimiter) && swipe.Contains(Track2StartDelimiter))
            {
                return (swipe.IndexOf(Track1StartDelimiter[0]) < swipe.IndexOf(Track2StartDelimiter[0]))
                           ? TrackFormatType.Track1Then2
                           : TrackFormatType.Track2Then1;
            }
            if (swipe.Contains(NameDelimiter))
            {
                return TrackFormatType.Track1;
            }
            if (swipe.Contains(ExpirationDelimiter))
            {
                return TrackFormatType.Track2;
            }
            if (swipe.StartsWith(Track2StartDelimiter) && swipe.Contains(EndDelimiter))
            {
                return TrackFormatType.TrackGift;
            }
            return TrackFormatType.TrackCC;
        }

        private static CardDataParseResult IsValidTrackData(string swipe, TrackFormatType trackFormat)
        {
            // More than one '%' or ';' means repeated tracks, so for example "%B..?%B..?" is
            // rejected before any format-specific rule runs.
            if (StringUtilities.CharCount(swipe, Track1StartDelimiter[0]) > 1 ||
                StringUtilities.CharCount(swipe, Track2StartDelimiter[0]) > 1)
            {
                return CardDataParseResult.MoreThanOneGivenTrack;
            }
            switch (trackFormat)
            {
                case TrackFormatType.Track1Then2:
                case TrackFormatType.Track1:
                    // Track formats must begin with their own start sentinel when it is present;
                    // keyed entries have no such rule.
                    if (swipe.Contains(Track1StartDelimiter) && !swipe.StartsWith(Track1StartDelimiter))
                    {
                        return CardDataParseResult.DataBeforeStartSentinel;
                    }
                    break;
                case TrackFormatType.Track2Then1:
                case TrackFormatType.Track2:
                case TrackFormatType.TrackGift:
                    if (swipe.Contains(Track2StartDelimiter) && !swipe.StartsWith(Track2StartDelimiter))
                    {
                        return CardDataParseResult.DataBeforeStartSentinel;
                    }
                    break;
            }
            // Any '?' must be the final character, so a two-track swipe passes only when its
            // second track's end sentinel closes the string.
            if (swipe.Contains(EndDelimiter) && !swipe.EndsWith(EndDelimiter))
            {
                return CardDataParseResult.DataAfterEndSentinel;
            }
            return CardDataParseResult.Success;
        }

        private CardDataParseResult GetTrack1AndTrack2Info(string swipe, TrackFormatType trackFormat)
        {
            try
            {
                // The two switch statements parse the first track from the whole swipe, then the
                // second track from the text after the first '?'.
                CardDataParseResult result = CardDataParseResult.UnknownTrackFormat;
                switch (trackFormat)
                {
                    case TrackFormatType.Track1Then2:
                        result = GetTrack1Info(swipe);
                        break;
                    case TrackFormatType.Track2Then1:
                        result = GetTrack2Info(swipe);
                        break;
                }
                if (result != CardDataParseResult.Success)
                {
                    return ClearAndReturnResult(result);
                }

                // The first track's account is saved here because parsing the second track
                // overwrites Account.
                string account = Account;
                string nextTrack;

                nextTrack = swipe.Substring(swipe.IndexOf(EndDelimiter[0]) + 1);
                switch (trackFormat)
                {
                    case TrackFormatType.Track1Then2:
                        result = GetTrack2Info(nextTrack);

                        break;
                    case TrackFormatType.Track2Then1:
                        result = GetTrack1Info(nextTrack);

                        break;
                }
                if (result != CardDataParseResult.Success)
                {
                    return ClearAndReturnResult(result);
                }

                // The two track strings must together account for the whole swipe, so any
                // characters between or around them give DataBetweenTracks.
                if (Track1.Length + Track2.Length != swipe.Length)
                {
                    return ClearAndReturnResult(CardDataParseResult.DataBetweenTracks);
                }

                // Accounts are compared with spaces removed, and only for unencrypted swipes. This
                // relies on ParseTrackData setting EncryptedDeviceTrackData before calling this
                // method.
                if (string.IsNullOrWhiteSpace(EncryptedDeviceTrackData) && account.Replace(" ", string.Empty) != Account.Replace(" ", string.Empty))
                {
                    return ClearAndReturnResult(CardDataParseResult.AccountNumbersDifferentOnTracks);
                }
                if (trackFormat == TrackFormatType.Track2Then1)
                {
                    // A swipe with track 2 first is reordered so TrackData always lists track 1
                    // before track 2.
                    TrackData = Track1 + Track2;
                }
                return CardDataParseResult.Success;
            }
            catch (Exception)
            {
                return ClearAndReturnResult(CardDataParseResult.Exception);
            }
        }

        private CardDataParseResult GetTrack1Info(string swipe)
        {
            try
            {
                if (swipe.Contains(Track1StartDelimiter) && swipe.Contains(EndDelimiter))
                {
                    Track1 = StringUtilities.Mid(swipe, Track1StartDelimiter[0], EndDelimiter[0]);
                }
                else
                {
                    // Only one of the two sentinels means a broken track. With neither, the input
                    // is treated as bare track 1 content, unless it holds '=', in which case
                    // UnknownTrackFormat is returned without clearing and the caller clears.
                    if (swipe.Contains(Track1StartDelimiter) || swipe.Contains(EndDelimiter))
                    {
                        return ClearAndReturnResult(CardDataParseResult.MissingTrackSentinel);
                    }
                    if (swipe.Contains(ExpirationDelimiter))
                    {
                        return CardDataParseResult.UnknownTrackFormat;
                    }
                    // Bare content is wrapped as "%B" + content + "?", so "123^NAME^2512" becomes
                    // "%B123^NAME^2512?".
                    Track1 = Track1StartDelimiter + Track1FormatDelimiter + swipe + EndDelimiter;
                    TrackData = Track1;
                }
                // Four characters or fewer, such as "%B1?", leave no room for an account and name,
                // so the track counts as empty.
                if (Track1.Length <= 4)
                {
                    return ClearAndReturnResult(CardDataParseResult.MissingTrackData);
                }
                Track1 = Track1.Replace(Track1StartDelimiter + "M", Track1StartDelimiter + Track1FormatDelimiter);

                Account = StringUtilities.Between(Track1, Track1FormatDelimiter[0], NameDelimiter[0]);

                // Everything after the first '^'; the name is kept only if a second '^' follows at
                // a position greater than 0, with the text trimmed.
                string nameAndRest = Track1.Substring(Track1.IndexOf(NameDelimiter[0]) + 1);

                //See if any data (like promotiondata) is in the name field of the MSR string
                if (nameAndRest.IndexOf(NameDelimiter[0]) > 0)
                {
                    nameAndRest = nameAndRest.Remove(nameAndRest.IndexOf(NameDelimiter[0]));
                    nameAndRest = nameAndRest.Trim();
                    Name = nameAndRest;
                }
                else
                {
                    Name = string.Empty;
                }

                int iExpirationPos = Track1.LastIndexOf(NameDelimiter[0]);

                // The date follows the last '^' as YYMM. For "...^2512101?", the year is "25" and
                // the month is "12". At least four characters must follow the '^'.
                if (iExpirationPos > -1 && Track1.Length > iExpirationPos + 4)
                {
                    ExpirationMonth = Track1.Substring(iExpirationPos + 3, 2);
                    ExpirationYear = Track1.Substring(iExpirationPos + 1, 2);
                }
                else
                {
                    ExpirationMonth = string.Empty;
                    ExpirationYear = string.Empty;
                }
                ReplaceTrackAsterisks();
                return CardDataParseResult.Success;
            }
            catch (Exception)
            {
                return ClearAndReturnResult(CardDataParseResult.Exception);
            }
        }

        private CardDataParseResult GetTrack2Info(string swipe)
        {
            try
            {
                if (swipe.Contains(Track2StartDelimiter) && swipe.Contains(EndDelimiter))
                {
                    Track2 = StringUtilities.Mid(swipe, Track2StartDelimiter[0], EndDelimiter[0]);
                }
                else
                {
                    if (swipe.Contains(Track2StartDelimiter) || swipe.Contains(EndDelimiter))
                    {
                        return ClearAndReturnResult(CardDataParseResult.MissingTrackSentinel);
                    }
                    Track2 = Track2StartDelimiter + swipe + EndDelimiter;
                    TrackData = Track2;
                }
                // Three characters or fewer, such as ";1?", mean the track holds no usable data.
                if (Track2.Length <= 3)
                {
                    return ClearAndReturnResult(CardDataParseResult.MissingTrackData);
                }

                Account = StringUtilities.Between(Track2, Track2StartDelimiter[0], ExpirationDelimiter[0]);

                // added check for blank expiration date
                int iExpirationPos = Track2.IndexOf(ExpirationDelimiter[0]);
                // The date follows '=' as YYMM, so "=2512101" gives year "25" and month "12". If
                // fewer than five characters follow '=', the expiration stays as Clear left it.
                if (iExpirationPos > 0 && Track2.Length > iExpirationPos + 5)
                {
                    ExpirationMonth = Track2.Substring(Track2.IndexOf(ExpirationDelimiter[0]) + 3, 2);
                    ExpirationYear = Track2.Substring(Track2.IndexOf(ExpirationDelimiter[0]) + 1, 2);
                }

                // The language indicator is the character just before the end sentinel; anything
                // other than "1" or "2" becomes "1".
                string sLanguageIndicator = Track2.Substring(Track2.Length - 2, 1);
                if (sLanguageIndicator != "1" && sLanguageIndicator != "2")
                {
                    sLanguageIndicator = "1";
                }
                Language = sLanguageIndicator;

                // The three characters after the date are the service code, "101" in the example
                // above; this needs more than eight characters after '='.
                if (iExpirationPos > 0 && Track2.Length > iExpirationPos + 8)
                {
                    ServiceCode = Track2.Substring(Track2.IndexOf(ExpirationDelimiter[0]) + 5, 3);
                }
                ReplaceTrackAsterisks();
                return CardDataParseResult.Success;
            }
            catch (Exception)
            {
                return ClearAndReturnResult(CardDataParseResult.Exception);
            }
        }

        private CardDataParseResult GetGiftCardAccount(string swipe)
        {
            // The gift account is the text between ';' and '?'. On failure nothing is set here,
            // and ParseTrackData clears the fields.
            string giftAccount = StringUtilities.Between(swipe, Track2StartDelimiter[0], EndDelimiter[0]);
            if (!CardDataUtilities.IsValidGiftAccount(giftAccount))
            {
                return CardDataParseResult.InvalidGiftAccount;
            }
            Account = giftAccount;
            Track2 = swipe;
            return CardDataParseResult.Success;
        }

        private CardDataParseResult GetKeyedCardNum(string acct)
        {
            CardDataParseResult result = CardDataParseResult.InvalidManuallyKeyedEntry;
            // A keyed entry is accepted if it is a gift account, an XC account ID, or an account
            // number checked without mod 10. Only Account is set; the other fields keep the empty
            // values from Clear.
            if (CardDataUtilities.IsValidGiftAccount(acct) || CardDataUtilities.IsValidXCAccountID(acct)
                || CardDataUtilities.IsValidAccountNumber(acct, false))
            {
                Account = acct;
                ReplaceTrackAsterisks();
                result = CardDataParseResult.Success;
            }
            return result;
        }

        private void ReplaceTrackAsterisks()
        {
            // A masked "**" month becomes the current two-digit month.
            if (ExpirationMonth == "**")
            {
                ExpirationMonth = DateTime.Now.ToString("MM");
            }
            if (ExpirationYear == "**")
            {
                // A masked "**" year becomes the last two digits of the current four-digit year,
                // formatted with the invariant culture.
                ExpirationYear = DateTime.Now.Year.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(2);
            }
        }
        #endregion
    }
}
