/*
 * Adapts the iPP320 EMV flow to Canadian use, mainly by keeping the terminal's display language in
 * step with the card, the transaction parameters or the configured Canadian default. Language is
 * resolved by priority: the card's preferred language from EMV tags first, then the parameters or
 * CurrentLanguage, then MyDeviceSettings.DefaultCanadianLanguage. SetCurrentLanguage writes the
 * result to the device before prompts, cash back, tips, configuration and going offline. Debit
 * voids get their own message exchange, credit on cards with one AID prefix is refused, and a few
 * English prompts and errors are replaced with French text.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using System.Globalization;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    internal class RbaIpp320CaEmv : RbaEmv
    {
        internal new const string DeviceName = "Ingenico iPP320 (Canadian EMV Contactless)";

        #region Private varirable
        /// <summary>
        /// Set to true the first time SendTransactionAmountToDevice(bool) succeeds; after that the
        /// TotalTransactionAmount variable is not rewritten by that overload.
        /// </summary>
        private bool _isTransactionAmountSet;
        #endregion

        #region Overloaded Properties and Methods
        internal override string MyDeviceName
        {
            get { return DeviceName; }
        }

        internal override string DeviceFolderName
        {
            get { return DeviceName; }
        }

        internal override string MinimumRbaVersion
        {
            get { return "2334"; }
        }

        internal override string IngenicoDeviceName
        {
            get { return "iPP320"; }
        }

        protected override int DisplayTextCollumnWidth
        {
            get { return 23; }
        }

        protected override int DisplayTextRowCount
        {
            get { return 10; }
        }

        protected override int YesNoTextCollumnWidth
        {
            get { return 23; }
        }

        protected override string PromptPinAmountMessage
        {
            get { return "Amount Due: $"; }
        }

        protected override string LogoSize
        {
            get { return ""; }
        }

        /// <summary>
        /// The amount of time needed for the device to reboot.
        /// </summary>
        protected override int DeviceRebootTime
        {
            get { return 15000; }
        }
        #endregion

        #region Constructors
        internal RbaIpp320CaEmv(ISerialPort commPort, ICommonIo io) : base(commPort, io)
        {
            // Fallback is turned off for this device; the parameterless constructor reaches this
            // through the one-argument overload, so every constructor sets it.
            _allowFallback = false;
        }

        public RbaIpp320CaEmv(ISerialPort commPort) : base(commPort)
        {
            _allowFallback = false;
        }

        /// <summary>
        /// Chains to the one-argument constructor with a null serial port, which also sets
        /// _allowFallback to false.
        /// </summary>
        public RbaIpp320CaEmv()
            : this(null)
        {
        }
        #endregion

        #region Base Methods Overwrite

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.RbaIpp320CaEmv;
        }

        /// <summary>
        /// CountryUs is explicitly false here, so the base cannot report it; the eight listed
        /// features are true, and any other feature is left to the base.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CountryCanada:
                case Features.RcmDevices:
                case Features.ContactlessEnabled:
                case Features.ScheduledUpdates:
                case Features.LanguageSelection:
                case Features.ShowMessageWithLanguage:
                case Features.DeviceMid:
                case Features.DeviceCreditMid:
                    return true;
                case Features.CountryUs:
                    return false;
                default:
                    return base.SupportsFeature(feature);
            }
        }

        /// <summary>
        /// Reads the MID from device settings and always returns Success, even when the setting is
        /// empty.
        /// </summary>
        public override ResponseCodes GetDeviceMid(out string retMid)
        {
            retMid = MyDeviceSettings.Mid;
            return ResponseCodes.Success;
        }

        public override ResponseCodes GetDeviceCreditMid(out string mid)
        {
            mid = MyDeviceSettings.CreditMid;
            return ResponseCodes.Success;
        }
        #endregion

        #region Language Methods
        /// <summary>
        /// Card language taken from EMV tags in ParseRbaTag; while it is not Unknown it outranks
        /// the transaction parameters and the settings default.
        /// </summary>
        protected Languages _cardPreferredLanguage = Languages.Unknown;
        /// <summary>
        /// Only English (device value "1") and French (device value "3") are written to the device;
        /// any other language, including Unknown and Spanish, writes nothing and returns Success.
        /// </summary>
        internal virtual ResponseCodes SetCurrentLanguage(Languages language)
        {
            ResponseCodes ret;
            switch (language)
            {
                case Languages.English:
                    ret = SetVariable(RbaVariable.CurrentLanguage, "1");
                    break;
                case Languages.French:
                    ret = SetVariable(RbaVariable.CurrentLanguage, "3");
                    break;
                default:
                    ret = ResponseCodes.Success;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Uses _cardPreferredLanguage first, then _parameters.Language, then the settings default.
        /// If Enum.TryParse fails on the setting, language keeps the enum's default value, and
        /// SetCurrentLanguage sends nothing unless that value is English or French. Exceptions are
        /// logged and turned into Failure.
        /// </summary>
        internal virtual ResponseCodes ApplyCurrentLanguage()
        {
            try
            {
                var ret = ResponseCodes.Failure;

                if (_cardPreferredLanguage != Languages.Unknown)
                {
                    ret = SetCurrentLanguage(_cardPreferredLanguage);
                }
                else if (_parameters != null && _parameters.Language != Languages.Unknown)
                {
                    ret = SetCurrentLanguage(_parameters.Language);
                }
                else
                {
                    Languages language;
                    Enum.TryParse(MyDeviceSettings.DefaultCanadianLanguage, out language);
                    ret = SetCurrentLanguage(language);
                }

                return ret;
            }
            catch (Exception ex)
            {
                Utility.Log.LogDebug("Unable to set the current language." + ex.StackTrace);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// The passed language is replaced with GetDefaultLanguage() before the base runs. After
        /// the base succeeds, ApplyCurrentLanguage can still switch to the card's language if one
        /// is known.
        /// </summary>
        internal override ResponseCodes PrepareEmvTransaction(Languages currentLanguage)
        {
            ResponseCodes ret;
            currentLanguage = GetDefaultLanguage();
            ret = base.PrepareEmvTransaction(currentLanguage);
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }

            return ApplyCurrentLanguage();
        }

        protected internal override ResponseCodes DisplayCashBack(Languages currentLanguage)
        {
            // Uses CurrentLanguage when it is set, otherwise the default; the same language is set
            // on the device and passed to the base, so screen and prompt agree.
            currentLanguage = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            var ret = SetCurrentLanguage(currentLanguage);
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }

            return base.DisplayCashBack(currentLanguage);
        }

        /// <summary>
        /// Applies the language before the base so card-entry prompts use it, and again afterwards
        /// so any _cardPreferredLanguage set while the base ran takes effect; each failure stops
        /// the sequence.
        /// </summary>
        internal override ResponseCodes ProcessCardTransaction()
        {
            var ret = ResponseCodes.Failure;

            ret = ApplyCurrentLanguage();
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }

            ret = base.ProcessCardTransaction();
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }

            ret = ApplyCurrentLanguage();
            return ret;
        }
        #endregion

        protected override ResponseCodes SendEMVTransactionInitiationMessage(out SensitiveString deviceResponse)
        {
            deviceResponse = new SensitiveString();
            ResponseCodes ret;
            // A debit void sends "33.00." directly instead of the base initiation message.
            if (_parameters.TransactionType == TransactionTypes.DebitVoid)
            {
                ret = SendMessageToDeviceAndGetResponse("33.00.", "", deviceResponse, false, DeviceTimeout);
                // The reply may already be among the collected EMV responses; waiting happens only
                // when no entry starts with "33.00", and only a failed wait replaces the send
                // result.
                if (!_emvResponses.Exists(s=>s.StartsWith("33.00")))
                {
                    ret = WaitForAndValidateEmvResponses(DeviceTimeout);
                    if (ret != ResponseCodes.Success)
                    {
                        return ret;
                    }
                }

                return ret;
            }

            // Every transaction type other than DebitVoid uses the base initiation message
            // unchanged.
            ret = base.SendEMVTransactionInitiationMessage(out deviceResponse);
            return ret;
        }

        protected override ResponseCodes IsAidAllowedForCreditTransaction()
        {
            // Refuses a credit transaction when the card has EMV tags and its application
            // identifier, as a hex string, starts with the given prefix; debit transactions and
            // cards without tags pass.
            if (_card.Tags.Count > 0 && StringUtilities.GetHexString(_card.Tags[EmvTags.ApplicationIdentifierCard]).StartsWith("A0000002771010") && TransactionUtilities.IsCreditTransaction(_parameters.TransactionType))
            {
                Utility.Log.LogDebug("Interac Credit transaction are not supported, Try DebitSale transaction with Interac");
                return ResponseCodes.InvalidCardType;
            }
            return ResponseCodes.Success;
        }

        #region Parsing tag
        protected override void ParseRbaTag(RbaEmvCustomTags tag, byte[] value)
        {
            // The base parses the tag first; this override only adds the language handling.
            base.ParseRbaTag(tag, value);
            switch (tag)
            {
                case RbaEmvCustomTags.UserLanguage:
                    // UserLanguage is used only while no card language is known, so it never
                    // overrides an earlier value.
                    if (_cardPreferredLanguage == Languages.Unknown)
                    {
                        var rbaUerLang = Encoding.ASCII.GetString(value).ToLower();
                        // The ASCII value is lowercased, so "FR" and "fr" both map to French; any
                        // code other than en, fr or es leaves the language unchanged.
                        switch (rbaUerLang)
                        {
                            case "en":
                                _cardPreferredLanguage = Languages.English;
                                break;
                            case "fr":
                                _cardPreferredLanguage = Languages.French;
                                break;
                            case "es":
                                _cardPreferredLanguage = Languages.Spanish;
                                break;
                        }
                    }
                    break;
                // CardPreferredLanguage always overwrites, so it wins over UserLanguage whichever
                // tag arrives first.
                case RbaEmvCustomTags.CardPreferredLanguage:
                    var rbaPreferedUerLang = Encoding.ASCII.GetString(value).ToLower();
                    switch (rbaPreferedUerLang)
                    {
                        case "en":
                            _cardPreferredLanguage = Languages.English;
                            break;
                        case "fr":
                            _cardPreferredLanguage = Languages.French;
                            break;
                        case "es":
                            _cardPreferredLanguage = Languages.Spanish;
                            break;
                    }
                    break;
            }
        }

        protected override ResponseCodes GatherEmvStartResults()
        {
            ResponseCodes ret = ResponseCodes.Failure;

            // The base result is returned unchanged, but the language and account type are copied
            // to the card even when the base failed.
            ret = base.GatherEmvStartResults();
            // Copies the language gathered from tags so later ShowMessage and PromptError calls on
            // _card use it.
            _card.PreferredLanguage = _cardPreferredLanguage;
            if (_rbaTagList.ContainsKey(RbaEmvCustomTags.InteracAccountType))
            {
                // "0" maps to Checking, "1" to Savings, and any other value to Unknown; when the
                // tag is absent, BankAccountType is left as it was.
                switch (Encoding.ASCII.GetString(_rbaTagList[RbaEmvCustomTags.InteracAccountType]))
                {
                    case "0":
                        _card.BankAccountType = BankAccountTypes.Checking;
                        break;
                    case "1":
                        _card.BankAccountType = BankAccountTypes.Savings;
                        break;
                    default:
                        _card.BankAccountType = BankAccountTypes.Unknown;
                        break;
                }
            }
            return ret;
        }
        #endregion

        #region set default language

        /// <summary>
        /// Builds two configuration entries for ApplyDeviceConfigurationsAndValidate: the first
        /// always carries "1" whatever language is passed, and the second carries the Ready message
        /// in the given language. Returns null when building throws, which SetCanadianLanguage
        /// reports as Failure.
        /// </summary>
        internal virtual List<string[]> PrepareCanadianDefaultLanguageConfig(Languages language)
        {
            try
            {
                var RBADeviceConfigurations = new List<string[]>();
                var text = string.Empty;
                text = "1"; //EN
                RBADeviceConfigurations.Add(new[] { "7", "2", text });
                RBADeviceConfigurations.Add(new[] { "14", "1", MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Ready, language) });
                return RBADeviceConfigurations;
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex,false);
                return null;
            }
        }

        /// <summary>
        /// Returns _parameters.Language when parameters exist and their language is known;
        /// otherwise it parses DefaultCanadianLanguage from settings, and a failed parse yields the
        /// enum's default value. This method ignores the card language, so callers that need it
        /// check it first.
        /// </summary>
        internal virtual Languages GetDefaultLanguage()
        {
            var language = Languages.Unknown;
            if (_parameters == null || (_parameters != null && _parameters.Language == Languages.Unknown))
            {
                Languages defaultLanguage;
                Enum.TryParse(MyDeviceSettings.DefaultCanadianLanguage, out defaultLanguage);
                language = defaultLanguage;

                return language;
            }

            if (_parameters != null)
            {
                language = _parameters.Language;
            }

            return language;
        }

        /// <summary>
        /// ret starts as Failure, so a null or empty configuration list returns Failure without
        /// touching the device. Because ApplyDeviceConfigurationsAndValidate is overridden below,
        /// success also means the current language was set on the device.
        /// </summary>
        internal override ResponseCodes SetCanadianLanguage(Languages currentLanguage)
        {
            var ret = ResponseCodes.Failure;
            List<string[]> RBADeviceConfigurations = PrepareCanadianDefaultLanguageConfig(currentLanguage);
            if (RBADeviceConfigurations != null && RBADeviceConfigurations.Count > 0)
            {
                ret = ApplyDeviceConfigurationsAndValidate(RBADeviceConfigurations);
                if (ret != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }
            }
            return ret;
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Priority is the card's PreferredLanguage, then the language argument, then the default;
        /// for example, a French card makes the text French even when English is passed.
        /// </summary>
        public override ResponseCodes ShowMessage(MessageUtilities.Messages message, Languages language)
        {
            if (_card != null && _card.PreferredLanguage != Languages.Unknown)
            {
                return ShowMessage(MessageUtilities.GetGenericMessage(message, _card.PreferredLanguage), null);
            }
            if (language != Languages.Unknown)
            {
                return ShowMessage(MessageUtilities.GetGenericMessage(message, language), null);
            }
            return ShowMessage(MessageUtilities.GetGenericMessage(message, GetDefaultLanguage()), null);
        }

        /// <summary>
        /// Only a debit void with at least one collected EMV response does anything here; every
        /// other case returns Success. It first makes sure a "33.01" response is present, waiting
        /// if needed, and then sends "33.10.".
        /// </summary>
        protected virtual ResponseCodes ResumeFromEMVSuspendedStep()
        {
            var ret = ResponseCodes.Success;
            if (_parameters.TransactionType == TransactionTypes.DebitVoid && _emvResponses.Count > 0)
            {
                if (!_emvResponses.Exists(s => s.StartsWith("33.01")))
                {
                    ret = WaitForAndValidateEmvResponses(DeviceTimeout);
                    if (ret != ResponseCodes.Success)
                    {
                        return ret;
                    }
                }

                SensitiveString deviceResponse = new SensitiveString();

                // The send result is not checked; the outcome comes from whether a "33.10"
                // response is collected or arrives during the wait that follows.
                SendMessageToDeviceAndGetResponse("33.10.", "", deviceResponse, false, DeviceTimeout);
                if (!_emvResponses.Exists(s => s.StartsWith("33.10")))
                {
                    ret = WaitForAndValidateEmvResponses(DeviceTimeout);
                    return ret;
                }
            }

            return ret;
        }
        /// <summary>
        /// Send the transaction amount to the device.
        /// </summary>
        /// <param name="amount">The amount</param>
        /// <returns>ResponseCodes.Success if the amount was sent successfully, ResponseCodes.Failure if not</returns>
        protected override ResponseCodes SendTransactionAmountToDevice(int amount)
        {
            // The currency culture follows the default language (fr-CA for French, en-CA
            // otherwise) and ignores the card language; the result of SetVariable is not checked.
            CultureInfo currentCulture = GetDefaultLanguage() == Languages.French ? new CultureInfo("fr-CA") : new CultureInfo("en-CA");

            SetVariable(RbaVariable.TotalTransactionAmount, StringUtilities.PenniesToAmountString(amount, currentCulture, "C2"));
            // The device gets the raw amount in pennies as an invariant integer, so 1234 is sent
            // as "13." with "1234", while the formatted text goes only to the display variable.
            return SendMessageToDevice("13.", amount.ToString(CultureInfo.InvariantCulture));
        }

        protected override ResponseCodes SendTransactionAmountToDevice(bool SupressZeroAmount = false)
        {
            // Runs in this order: the base amount send, then the debit-void resume, then the
            // one-time display amount. A failure at either of the first two steps returns before
            // _isTransactionAmountSet changes.
            var ret = base.SendTransactionAmountToDevice(false);
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }

            ret = ResumeFromEMVSuspendedStep();
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }


            if (!_isTransactionAmountSet)
            {
                // Formats _amount in pennies with the same culture rule as the int overload, so
                // the amount shown matches that overload's output.
                CultureInfo currentCulture = GetDefaultLanguage() == Languages.French ? new CultureInfo("fr-CA") : new CultureInfo("en-CA");
                string penniesToAmountString = StringUtilities.PenniesToAmountString(_amount, currentCulture, "C2");
                SetVariable(RbaVariable.TotalTransactionAmount, penniesToAmountString);
            }

            _isTransactionAmountSet = true;
            return ResponseCodes.Success;
        }

        internal override void PromptError(string message)
        {
            // The card's preferred language is used when known, otherwise the default; only French
            // changes the text.
            Languages language = _card != null && _card.PreferredLanguage != Languages.Unknown ? _card.PreferredLanguage : GetDefaultLanguage();
            string errorMsg = "";
            if (language == Languages.French)
            {
                // Only these four English texts have French versions; any other message is shown
                // as given.
                switch (message)
                {
                    case "TAP ERROR":
                        errorMsg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.TapError, language);
                        break;
                    case "CHIP ERROR":
                        errorMsg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.ChipError, language);
                        break;
                    case "CARD READ ERROR, RETRY":
                        errorMsg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CardReadError, language);
                        break;
                    case "CHIP REQUIRED":
                        errorMsg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.ChipRequired, language);
                        break;
                    default:
                        errorMsg = message;
                        break;
                }
                DisplayText(errorMsg);
            }
            else
            {
                DisplayText(message);
            }

            // Three error beeps with two SpinWait(500) pauses between them, each run after the
            // text is on screen.
            ErrorBeep();
            SpinWait(500);
            ErrorBeep();
            SpinWait(500);
            ErrorBeep();

            // The header is reset afterwards, either to Please Wait in the chosen language or to
            // the formatted idle message, depending on SuppressIdlePrompt.
            string i4IdleMessage = SuppressIdlePrompt ? MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PleaseWait, language) : FormatIdleMessage(DefaultMessageToDisplay);
            SetVariable(RbaVariable.CustomLogoHeaderText, i4IdleMessage);
        }
        #endregion

        internal override ResponseCodes SetVariable(RbaVariable variable, string value)
        {
            string removeCmd = string.Empty;
            if (variable == RbaVariable.CardSwipePromptLine1 && value == "REMOVE CARD")
            {
                Languages lang = _cardPreferredLanguage != Languages.Unknown ? _cardPreferredLanguage : GetDefaultLanguage();
                if (lang == Languages.French)
                {
                    removeCmd = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, lang);
                }
                // If the French lookup returns null or empty, the English text is kept.
                if (!String.IsNullOrEmpty(removeCmd))
                {
                    value = removeCmd;
                }
            }

            return base.SetVariable(variable, value);
        }

        public override ResponseCodes ShowMessage(MessageUtilities.Messages message)
        {
            // Priority is _cardPreferredLanguage, then CurrentLanguage, then the default; the
            // two-argument overload still lets _card.PreferredLanguage win over this choice.
            Languages cardLang = _cardPreferredLanguage != Languages.Unknown ? _cardPreferredLanguage : CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            return ShowMessage(message, cardLang);
        }

        public override ResponseCodes PromptDebitOrCredit(out CardTypes cardType)
        {
            var ret = ResponseCodes.Failure;

            Languages language = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            // The prompt runs even if setting the language fails; a language failure is then
            // returned in place of the prompt result, and cardType still holds what the base set.
            ResponseCodes responseCode = SetCurrentLanguage(language);
            ret = base.PromptDebitOrCredit(out cardType);

            if (responseCode != ResponseCodes.Success)
            {
                return responseCode;
            }
            return ret;
        }

        internal override ResponseCodes WaitForCardRemoval(bool forceErrorBeep = false)
        {
            // A swiped debit return skips the removal wait and returns Success; every other case
            // uses the base with forceErrorBeep false.
            if (TransactionUtilities.IsReturnTransaction(_parameters.TransactionType) && TransactionUtilities.IsDebitTransaction(_parameters.TransactionType) && _cardEntryMethod == CardEntryMethods.Swiped)
            {
                return ResponseCodes.Success;
            }
            return base.WaitForCardRemoval(false);
        }

        internal override ResponseCodes SendProcessorResponseToDevice(UsEmvProcessorResponse processorResponse)
        {
            return SendProcessorResponseToDeviceEmv(processorResponse);
        }

        internal override ResponseCodes ApplyDeviceConfigurationsAndValidate(IEnumerable<string[]> RBADeviceConfigurations, bool takeOffline = false)
        {
            // After a successful configuration, the device language is set again from
            // CurrentLanguage or the default; a base failure returns before that.
            var ret = base.ApplyDeviceConfigurationsAndValidate(RBADeviceConfigurations, takeOffline);
            if (ret != ResponseCodes.Success)
            {
                return ret;
            }
            Languages language = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            return SetCurrentLanguage(language);
        }
        internal override ResponseCodes SetCurrentLanguageOnDevice()
        {
            Languages language = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            return SetCurrentLanguage(language);
        }

        public override ResponseCodes PromptTip(out int tipAmount)
        {
            tipAmount = 0;
            var ret = ResponseCodes.Failure;

            Languages language = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            ResponseCodes responseCode = SetCurrentLanguage(language);
            if (responseCode != ResponseCodes.Success)
            {
                return responseCode;
            }

            return base.PromptTip(out tipAmount);
        }

        public override ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            tipAmount = 0;

            // The language set on the device and passed to the base comes from CurrentLanguage or
            // the default, not from the language argument.
            Languages currentLanguage = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            ResponseCodes responseCode = SetCurrentLanguage(currentLanguage);
            if (responseCode != ResponseCodes.Success)
            {
                return responseCode;
            }
            return base.PromptTip(currentLanguage, amount, out tipAmount);

        }

        public override ResponseCodes PromptYesNo(string text, string title, out bool retYesNo)
        {
            retYesNo = false;
            var ret = ResponseCodes.Failure;

            Languages language = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            ResponseCodes responseCode = SetCurrentLanguage(language);

            if (responseCode != ResponseCodes.Success)
            {
                return responseCode;
            }

            // French prompts with a blank title get the localized Question text; other languages
            // keep the title as given.
            if (language == Languages.French && string.IsNullOrWhiteSpace(title))
            {
                title = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Question, language);
            }

            return base.PromptYesNo(text, title, out retYesNo);
        }

        protected override ResponseCodes ProccessSwipedTransaction()
        {
            // Swipes are refused with InvalidCardType for Unknown and DebitRefund transactions
            // before any track data is parsed.
            if (_parameters.TransactionType == TransactionTypes.Unknown || _parameters.TransactionType == TransactionTypes.DebitRefund)
            {
                return ResponseCodes.InvalidCardType;
            }

            // Track data is parsed through RbaParseTrackData; on failure the card is cleared so no
            // partial track data stays on it.
            if (_card.ParseTrackData(RbaParseTrackData(_cardReadData), true) != CardDataParseResult.Success)
            {
                _card.Clear();
                return ResponseCodes.Failure;
            }

            return ResponseCodes.Success;
        }
        internal override ResponseCodes BringDeviceOffline(bool ignoreWaitTime = false, int timeout = 1000)
        {
            // The device language is set before going offline, and a failure here is reported as
            // plain Failure without calling the base.
            Languages language = CurrentLanguage != Languages.Unknown ? CurrentLanguage : GetDefaultLanguage();
            var responseCode = SetCurrentLanguage(language);
            if (responseCode != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }

            return base.BringDeviceOffline(ignoreWaitTime, timeout);

        }
    }
}
