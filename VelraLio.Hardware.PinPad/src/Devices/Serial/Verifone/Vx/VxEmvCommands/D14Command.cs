/*
 * Builds the D14 terminal-configuration record as an ordered list of byte buffers. A caller
 * constructs the command, then calls Initialize with every field value. Initialize checks the
 * strings and the two percentages first. It then writes each value into its own preallocated
 * buffer through a private setter and appends that buffer to the inherited DataElements list in
 * record order. Strings go in through Utility.SetStringValue, and numbers and most flags through
 * Utility.SetShortLittleEndian or SetIntLittleEndian. Initialized turns true only after the last
 * buffer is appended, so a true flag marks a complete list.
 */
#region

using System;
using System.Collections.Generic;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

#endregion

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
  /// <summary>
  /// Builds the D14 EMV terminal-configuration record. Every field has a fixed-size buffer, so the
  /// record has the same length on every call and only the contents change.
  /// </summary>
  internal class D14Command : BaseCommand
  {
    /// <summary>
    /// These buffers are reused across Initialize calls and added to DataElements by reference, not
    /// copied. A later call therefore also changes the bytes seen through a list built earlier.
    /// </summary>
    private readonly byte[] _recordNum = new byte[2];
    /// <summary>
    /// The 48 buffers in this class total 402 bytes, and Initialize appends each one exactly once.
    /// A successful call therefore leaves DataElements holding 402 bytes whatever the argument
    /// values, because the readonly buffers never change size.
    /// </summary>
    private readonly byte[] _schemeReference = new byte[2];
    private readonly byte[] _issuerReference = new byte[2];
    private readonly byte[] _trmDataPresent = new byte[2];
    private readonly byte[] _targetRsPercent = new byte[2];
    /// <summary>
    /// Four bytes here and in _rsThreshold because their setters write an int; the other numeric
    /// fields get two bytes because their setters cast to short first.
    /// </summary>
    private readonly byte[] _floorLimit = new byte[4];
    private readonly byte[] _rsThreshold = new byte[4];
    private readonly byte[] _maxTargetRsPercent = new byte[2];
    private readonly byte[] _merchantForcedOnlineFlag = new byte[2];
    private readonly byte[] _blacklistedCardSupportFlag = new byte[2];
    private readonly byte[] _fallbackAllowed = new byte[2];
    /// <summary>
    /// Each TAC string is checked against length 10 and lands in a 12-byte buffer, two bytes longer
    /// than the hex text.
    /// </summary>
    private readonly byte[] _tacDefault = new byte[12];
    private readonly byte[] _tacDenial = new byte[12];
    private readonly byte[] _tacOnline = new byte[12];
    /// <summary>
    /// The TDOL and DDOL strings are checked for a length of 1 to 65 and land in 66-byte buffers,
    /// one byte more than the longest accepted string.
    /// </summary>
    private readonly byte[] _defaultTdol = new byte[66];
    private readonly byte[] _defaultDdol = new byte[66];
    private readonly byte[] _nextRecord = new byte[2];
    private readonly byte[] _autoSelectApplication = new byte[2];
    /// <summary>
    /// Only ever filled from SetEMVCounter(0) in Initialize, so it never carries a caller value.
    /// </summary>
    private readonly byte[] _emvCounter = new byte[4];
    /// <summary>
    /// Country and currency codes are checked as 4 digits and stored in 6-byte buffers. Terminal
    /// capabilities (6 hex) and additional capabilities (10 hex) keep the same two-byte margin with
    /// 8 and 12.
    /// </summary>
    private readonly byte[] _countryCode = new byte[6];
    private readonly byte[] _currencyCode = new byte[6];
    private readonly byte[] _terminalCapabilities = new byte[8];
    private readonly byte[] _terminalAdditionalCapabilities = new byte[12];
    private readonly byte[] _terminalType = new byte[4];
    private readonly byte[] _merchantCategoryCode = new byte[6];
    /// <summary>
    /// The terminal category code is checked against length 4, and its buffer is also 4 bytes, so
    /// no spare byte is left.
    /// </summary>
    private readonly byte[] _terminalCategoryCode = new byte[4];
    /// <summary>
    /// The terminal ID is checked against length 8 and stored in a 9-byte buffer. The merchant ID
    /// (1 to 15) and acquirer ID (1 to 13) below each get one byte more than their longest accepted
    /// value.
    /// </summary>
    private readonly byte[] _terminalId = new byte[9];
    private readonly byte[] _merchantId = new byte[16];
    private readonly byte[] _acquirerId = new byte[14];
    /// <summary>
    /// The CAPK index (2 hex), the PIN timeout (3 digits) and the PIN macro number (1 to 2 digits)
    /// also sit in buffers one byte longer than their checked length.
    /// </summary>
    private readonly byte[] _capkIndex = new byte[3];
    private readonly byte[] _pinBypassFlag = new byte[2];
    private readonly byte[] _pinTimeout = new byte[4];
    private readonly byte[] _pinFormat = new byte[2];
    private readonly byte[] _pinScriptNum = new byte[2];
    private readonly byte[] _pinMacroNum = new byte[3];
    private readonly byte[] _pinDerivedKeyFlag = new byte[2];
    private readonly byte[] _pinDerivedMacroNumber = new byte[3];
    /// <summary>
    /// Like _pinBypassFlag, this two-byte field is written from the text "1" or "0" rather than
    /// through the short setter.
    /// </summary>
    private readonly byte[] _cardStatDisplayFlag = new byte[2];
    private readonly byte[] _termCurExp = new byte[2];
    private readonly byte[] _issAcqFlag = new byte[2];
    private readonly byte[] _noDisplaySupportFlag = new byte[2];
    private readonly byte[] _modifyCandidateListFlag = new byte[2];
    /// <summary>
    /// The six reserved buffers add 84 bytes to the record and never carry caller data.
    /// </summary>
    private readonly byte[] _reserveredForFutureUse1 = new byte[26];
    private readonly byte[] _reserveredForFutureUse2 = new byte[26];
    private readonly byte[] _reserveredForFutureUse3 = new byte[26];
    private readonly byte[] _reserveredForFutureUse4 = new byte[2];
    private readonly byte[] _reserveredForFutureUse5 = new byte[2];
    private readonly byte[] _reserveredForFutureUse6 = new byte[2];

    /// <summary>
    /// The constructor builds no DataElements and leaves Initialized false, so the command is not
    /// ready until Initialize succeeds.
    /// </summary>
    public D14Command()
    {
      Initialized = false;
      Command = "D14";
      SpecifiesLength = true;
    }

    /// <summary>
    /// Returns true only when every checked argument passes and all 48 buffers have been written
    /// and appended. A rejected argument or an exception gives false with Initialized still false,
    /// so the return value and the flag always agree once the call ends.
    /// </summary>
    public bool Initialize(string recordNumber, int schemeReference, int issuerReference, bool trmDataPresent,
                           int targetRsPercent, int floorLimit,
                           int rsThreshold, int maxTargetRsPercent, bool merchantForcedOnline, bool blacklistSupported,
                           bool fallbackAllowed, string tacDefault,
                           string tacDenial, string tacOnline, string defaultTdol, string defaultDdol, int nextRecord,
                           bool autoSelectApplication,
                           string countryCode, string currencyCode, string terminaCapabilities,
                           string additionalTerminalCapabilities,
                           string terminalType, string merchantCategoryCode, string terminalCategoryCode,
                           string terminalId, string merchantId, string acquirerId, string capkIndex,
                           bool pinBypassFlag, string pinTimeout, string pinFormat, string pinScriptNumber,
                           string pinMacroNumber, string pinDerviKeyFlag, string pinDerviMacroNum,
                           bool cardStatDisplay, int termCurExp, bool issAcq, bool noDisplaySupport,
                           bool modifyCandidateList)
    {
      // Cleared first so that a rejected argument or a thrown exception leaves the command marked
      // as not ready to send.
      Initialized = false;
      // The try covers validation and building alike, so an exception thrown by any helper becomes
      // a false return instead of reaching the caller.
      try
      {
        // All string checks run before any buffer is written, so a rejected call leaves the
        // buffers and DataElements as the previous call left them. The two pin-derived strings and
        // the int arguments other than the two percentages are not checked here.
        if (!StringUtilities.ValidateFormat(recordNumber, true, "^[0-9]+$", 2)
            || !StringUtilities.ValidateFormat(tacDefault, true, "^[0-9|A-F]+$", 10)
            || !StringUtilities.ValidateFormat(tacDenial, true, "^[0-9|A-F]+$", 10)
            || !StringUtilities.ValidateFormat(tacOnline, true, "^[0-9|A-F]+$", 10)
            || !StringUtilities.ValidateFormat(defaultTdol, false, "^[0-9|A-F]+$", 1, 65)
            || !StringUtilities.ValidateFormat(defaultDdol, false, "^[0-9|A-F]+$", 1, 65)
            || !StringUtilities.ValidateFormat(countryCode, true, "^[0-9]+$", 4)
            || !StringUtilities.ValidateFormat(currencyCode, true, "^[0-9]+$", 4)
            || !StringUtilities.ValidateFormat(terminaCapabilities, true, "^[0-9|A-F]+$", 6)
            || !StringUtilities.ValidateFormat(additionalTerminalCapabilities, true, "^[0-9|A-F]+$", 10)
            || !StringUtilities.ValidateFormat(terminalType, true, "^[0-9]+$", 2)
            || !StringUtilities.ValidateFormat(merchantCategoryCode, false, "^[0-9]+$", 4)
            || !StringUtilities.ValidateFormat(terminalCategoryCode, false, "^[0-9]+$", 4)
            || !StringUtilities.ValidateFormat(terminalId, false, "^[A-Z|a-z|0-9]+$", 8)
            || !StringUtilities.ValidateFormat(merchantId, false, "^(([1-9]+[0-9]*)|0?)$", 1, 15)
            || !StringUtilities.ValidateFormat(acquirerId, false, "^(([1-9]+[0-9]*)|0?)$", 1, 13)
            || !StringUtilities.ValidateFormat(capkIndex, false, "^[0-9|A-F]+$", 2)
            || !StringUtilities.ValidateFormat(pinTimeout, false, "^[0-9]+$", 3)
            || !StringUtilities.ValidateFormat(pinFormat, false, "^[0-9|A-F]+$", 1)
            || !StringUtilities.ValidateFormat(pinScriptNumber, false, "^(([1-9]+[0-9]*)|0?)$", 1)
            || !StringUtilities.ValidateFormat(pinMacroNumber, false, "^[0-9]+$", 1, 2))
        {
          // Reached as soon as any string fails. For example, merchantId "0120" fails its pattern,
          // while "120" passes. That pattern takes either digits with no leading zero or a lone
          // "0", and on its own it also matches an empty string.
          return false;
        }
        // Both percentages must lie in 0 to 100; the end values 0 and 100 are accepted.
        if (targetRsPercent < 0 || targetRsPercent > 100 || maxTargetRsPercent < 0 || maxTargetRsPercent > 100)
        {
          // This check runs after the string checks but still before any buffer is written. So 100
          // is accepted, while 101 or -1 returns false here with the previous buffers untouched.
          return false;
        }

        // A fresh list on each call keeps a repeated Initialize from appending a second copy of
        // the record.
        DataElements = new List<byte[]>();

        // The order of the Add calls is the field order of the record. Moving, adding or removing
        // one shifts every later field.
        SetRecordNumber(recordNumber);
        DataElements.Add(_recordNum);
        SetSchemeReference(schemeReference);
        DataElements.Add(_schemeReference);
        SetIssuerReference(issuerReference);
        DataElements.Add(_issuerReference);
        // Boolean options become the number 1 or 0 in a two-byte field.
        SetTrmDataPresent(trmDataPresent ? 1 : 0);
        DataElements.Add(_trmDataPresent);
        // targetRsPercent has already been limited to 0 to 100, so the short cast in its setter
        // cannot wrap. schemeReference and issuerReference above get no such limit.
        SetTargetRsPercent(targetRsPercent);
        DataElements.Add(_targetRsPercent);
        SetFloorLimit(floorLimit);
        DataElements.Add(_floorLimit);
        SetRsThreshold(rsThreshold);
        DataElements.Add(_rsThreshold);
        SetMaxTargetRsPercent(maxTargetRsPercent);
        DataElements.Add(_maxTargetRsPercent);
        SetMerchantForcedOnlineFlag(merchantForcedOnline ? 1 : 0);
        DataElements.Add(_merchantForcedOnlineFlag);
        SetBlacklistedCardSupportFlag(blacklistSupported ? 1 : 0);
        DataElements.Add(_blacklistedCardSupportFlag);
        SetFallbackAllowed(fallbackAllowed ? 1 : 0);
        DataElements.Add(_fallbackAllowed);
        SetTacDefault(tacDefault);
        DataElements.Add(_tacDefault);
        SetTacDenial(tacDenial);
        DataElements.Add(_tacDenial);
        SetTacOnline(tacOnline);
        DataElements.Add(_tacOnline);
        SetDefaultTdol(defaultTdol);
        DataElements.Add(_defaultTdol);
        SetDefaultDdol(defaultDdol);
        DataElements.Add(_defaultDdol);
        // nextRecord is an unchecked int passed through the short cast in its setter, so a value
        // above 32767 wraps rather than being rejected.
        SetNextRecord(nextRecord);
        DataElements.Add(_nextRecord);
        SetAutoSelectApplication(autoSelectApplication ? 1 : 0);
        DataElements.Add(_autoSelectApplication);
        // The EMV counter is always sent as zero; no argument feeds it.
        SetEMVCounter(0);
        DataElements.Add(_emvCounter);
        SetCountryCode(countryCode);
        DataElements.Add(_countryCode);
        SetCurrencyCode(currencyCode);
        DataElements.Add(_currencyCode);
        SetTerminalCapabilities(terminaCapabilities);
        DataElements.Add(_terminalCapabilities);
        SetAdditionalTerminalCapabilities(additionalTerminalCapabilities);
        DataElements.Add(_terminalAdditionalCapabilities);
        SetTerminalType(terminalType);
        DataElements.Add(_terminalType);
        SetMerchantCategoryCode(merchantCategoryCode);
        DataElements.Add(_merchantCategoryCode);
        SetTerminalCategoryCode(terminalCategoryCode);
        DataElements.Add(_terminalCategoryCode);
        SetTerminalId(terminalId);
        DataElements.Add(_terminalId);
        SetMerchantID(merchantId);
        DataElements.Add(_merchantId);
        SetAcquirerID(acquirerId);
        DataElements.Add(_acquirerId);
        SetCapkIndex(capkIndex);
        DataElements.Add(_capkIndex);
        // These two flags are written as the text "1" or "0". The other flags go through
        // SetShortLittleEndian as numbers.
        SetPinBypassFlag(pinBypassFlag ? "1" : "0");
        DataElements.Add(_pinBypassFlag);
        // pinTimeout is written as text from a digit string checked against length 3, not as a
        // number through the short setter.
        SetPinTimeout(pinTimeout);
        DataElements.Add(_pinTimeout);
        SetPinFormat(pinFormat);
        DataElements.Add(_pinFormat);
        SetPinScriptNum(pinScriptNumber);
        DataElements.Add(_pinScriptNum);
        SetPinMacroNum(pinMacroNumber);
        DataElements.Add(_pinMacroNum);
        SetPinDerivedKeyFlag(pinDerviKeyFlag);
        DataElements.Add(_pinDerivedKeyFlag);
        SetPinDerivedMacroNum(pinDerviMacroNum);
        DataElements.Add(_pinDerivedMacroNumber);
        SetCardStatDisplayFlag(cardStatDisplay ? "1" : "0");
        DataElements.Add(_cardStatDisplayFlag);
        // termCurExp has no range check. The value 2 arrives as the short 2, and 65538 also
        // becomes 2, because the cast in SetTermCurExp keeps only the low 16 bits.
        SetTermCurExp(termCurExp);
        DataElements.Add(_termCurExp);
        SetIssAcqFlag(issAcq ? 1 : 0);
        DataElements.Add(_issAcqFlag);
        SetNoDisplaySupportFlag(noDisplaySupport ? 1 : 0);
        DataElements.Add(_noDisplaySupportFlag);
        SetModifyCandidateListFlag(modifyCandidateList ? 1 : 0);
        DataElements.Add(_modifyCandidateListFlag);
        // The reserved fields are always filled from null or zero. They keep the record at its
        // fixed size and hold the later fields in place.
        SetReserveredForFutureUse1(null);
        DataElements.Add(_reserveredForFutureUse1);
        SetReserveredForFutureUse2(null);
        DataElements.Add(_reserveredForFutureUse2);
        SetReserveredForFutureUse3(null);
        DataElements.Add(_reserveredForFutureUse3);
        SetReserveredForFutureUse4(0);
        DataElements.Add(_reserveredForFutureUse4);
        SetReserveredForFutureUse5(0);
        DataElements.Add(_reserveredForFutureUse5);
        SetReserveredForFutureUse6(0);
        DataElements.Add(_reserveredForFutureUse6);

        // Set only here, after the last reserved buffer is appended. A true flag therefore means
        // DataElements holds all 48 buffers in record order.
        Initialized = true;
        return true;
      }
      catch
      {
        // DataElements was replaced before the setters ran. An exception thrown while building
        // therefore leaves a partial list in place, and only the false result and Initialized show
        // that it is incomplete.
        return false;
      }
    }

    /// <summary>
    /// The record number is checked as digits against length 2 and fills the 2-byte buffer with no
    /// spare byte.
    /// </summary>
    private void SetRecordNumber(String value)
    {
      Utility.SetStringValue(value, _recordNum);
    }

    private void SetSchemeReference(int value)
    {
      // The (short) cast keeps only the low 16 bits in the default unchecked context, so 70000
      // arrives as 4464 and 40000 as -25536. This applies to every short setter in this class.
      Utility.SetShortLittleEndian((short) value, _schemeReference);
    }

    private void SetIssuerReference(int value)
    {
      Utility.SetShortLittleEndian((short) value, _issuerReference);
    }

    private void SetTrmDataPresent(int value)
    {
      Utility.SetShortLittleEndian((short) value, _trmDataPresent);
    }

    private void SetTargetRsPercent(int value)
    {
      Utility.SetShortLittleEndian((short) value, _targetRsPercent);
    }

    private void SetFloorLimit(int value)
    {
      // The floor limit and the threshold take the full int range in four bytes; no sign check is
      // made on them.
      Utility.SetIntLittleEndian(value, _floorLimit);
    }

    private void SetRsThreshold(int value)
    {
      Utility.SetIntLittleEndian(value, _rsThreshold);
    }

    private void SetMaxTargetRsPercent(int value)
    {
      Utility.SetShortLittleEndian((short) value, _maxTargetRsPercent);
    }

    private void SetMerchantForcedOnlineFlag(int value)
    {
      Utility.SetShortLittleEndian((short) value, _merchantForcedOnlineFlag);
    }

    private void SetBlacklistedCardSupportFlag(int value)
    {
      Utility.SetShortLittleEndian((short) value, _blacklistedCardSupportFlag);
    }

    private void SetFallbackAllowed(int value)
    {
      Utility.SetShortLittleEndian((short) value, _fallbackAllowed);
    }

    /// <summary>
    /// Only a 10-character hex string reaches this setter, because Initialize rejects others first.
    /// That check is the only limit on what goes into the 12-byte buffer; the same holds for the
    /// denial and online TAC setters.
    /// </summary>
    private void SetTacDefault(String value)
    {
      Utility.SetStringValue(value, _tacDefault);
    }

    private void SetTacDenial(String value)
    {
      Utility.SetStringValue(value, _tacDenial);
    }

    private void SetTacOnline(String value)
    {
      Utility.SetStringValue(value, _tacOnline);
    }

    /// <summary>
    /// Receives 1 to 65 hex characters, so the text is never longer than the 66-byte buffer; the
    /// DDOL setter below follows the same rule.
    /// </summary>
    private void SetDefaultTdol(String value)
    {
      Utility.SetStringValue(value, _defaultTdol);
    }

    private void SetDefaultDdol(String value)
    {
      Utility.SetStringValue(value, _defaultDdol);
    }

    private void SetNextRecord(int value)
    {
      Utility.SetShortLittleEndian((short) value, _nextRecord);
    }

    private void SetAutoSelectApplication(int value)
    {
      Utility.SetShortLittleEndian((short) value, _autoSelectApplication);
    }

    /// <summary>
    /// Casting ulong to int keeps only the low 32 bits; Initialize only ever passes zero.
    /// </summary>
    private void SetEMVCounter(ulong value)
    {
      Utility.SetIntLittleEndian((int) value, _emvCounter);
    }

    /// <summary>
    /// The country code reaches this setter only as a digit string checked against length 4, and
    /// the currency code below is checked the same way.
    /// </summary>
    private void SetCountryCode(String value)
    {
      Utility.SetStringValue(value, _countryCode);
    }

    private void SetCurrencyCode(String value)
    {
      Utility.SetStringValue(value, _currencyCode);
    }

    private void SetTerminalCapabilities(String value)
    {
      Utility.SetStringValue(value, _terminalCapabilities);
    }

    private void SetAdditionalTerminalCapabilities(String value)
    {
      Utility.SetStringValue(value, _terminalAdditionalCapabilities);
    }

    private void SetTerminalType(String value)
    {
      Utility.SetStringValue(value, _terminalType);
    }

    private void SetMerchantCategoryCode(String value)
    {
      Utility.SetStringValue(value, _merchantCategoryCode);
    }

    private void SetTerminalCategoryCode(String value)
    {
      Utility.SetStringValue(value, _terminalCategoryCode);
    }

    private void SetTerminalId(String value)
    {
      Utility.SetStringValue(value, _terminalId);
    }

    /// <summary>
    /// The merchant ID reaches here as digits, either with no leading zero or as a lone "0", and is
    /// written as text, not converted to a number.
    /// </summary>
    private void SetMerchantID(String value)
    {
      Utility.SetStringValue(value, _merchantId);
    }

    private void SetAcquirerID(String value)
    {
      Utility.SetStringValue(value, _acquirerId);
    }

    private void SetCapkIndex(String value)
    {
      Utility.SetStringValue(value, _capkIndex);
    }

    private void SetPinBypassFlag(String value)
    {
      Utility.SetStringValue(value, _pinBypassFlag);
    }

    private void SetPinTimeout(String value)
    {
      Utility.SetStringValue(value, _pinTimeout);
    }

    private void SetPinFormat(String value)
    {
      Utility.SetStringValue(value, _pinFormat);
    }

    private void SetPinScriptNum(String value)
    {
      Utility.SetStringValue(value, _pinScriptNum);
    }

    private void SetPinMacroNum(String value)
    {
      Utility.SetStringValue(value, _pinMacroNum);
    }

    private void SetPinDerivedKeyFlag(String value)
    {
      Utility.SetStringValue(value, _pinDerivedKeyFlag);
    }

    private void SetPinDerivedMacroNum(String value)
    {
      Utility.SetStringValue(value, _pinDerivedMacroNumber);
    }

    private void SetCardStatDisplayFlag(String value)
    {
      Utility.SetStringValue(value, _cardStatDisplayFlag);
    }

    private void SetTermCurExp(int value)
    {
      Utility.SetShortLittleEndian((short) value, _termCurExp);
    }

    private void SetIssAcqFlag(int value)
    {
      Utility.SetShortLittleEndian((short) value, _issAcqFlag);
    }

    private void SetNoDisplaySupportFlag(int value)
    {
      Utility.SetShortLittleEndian((short) value, _noDisplaySupportFlag);
    }

    private void SetModifyCandidateListFlag(int value)
    {
      Utility.SetShortLittleEndian((short) value, _modifyCandidateListFlag);
    }

    /// <summary>
    /// Initialize calls this setter and the next two only with null. What the 26-byte buffer then
    /// holds is decided entirely by how Utility.SetStringValue treats a null string.
    /// </summary>
    private void SetReserveredForFutureUse1(String value)
    {
      Utility.SetStringValue(value, _reserveredForFutureUse1);
    }

    private void SetReserveredForFutureUse2(String value)
    {
      Utility.SetStringValue(value, _reserveredForFutureUse2);
    }

    private void SetReserveredForFutureUse3(String value)
    {
      Utility.SetStringValue(value, _reserveredForFutureUse3);
    }

    /// <summary>
    /// Called only with zero, as are the next two setters, so the short cast never changes the
    /// value.
    /// </summary>
    private void SetReserveredForFutureUse4(int value)
    {
      Utility.SetShortLittleEndian((short) value, _reserveredForFutureUse4);
    }

    private void SetReserveredForFutureUse5(int value)
    {
      Utility.SetShortLittleEndian((short) value, _reserveredForFutureUse5);
    }

    private void SetReserveredForFutureUse6(int value)
    {
      Utility.SetShortLittleEndian((short) value, _reserveredForFutureUse6);
    }
  }
}
