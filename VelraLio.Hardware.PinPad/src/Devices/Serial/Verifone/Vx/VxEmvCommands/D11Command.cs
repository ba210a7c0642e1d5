/*
 * Builds a D11 command that carries a public key's rid, pkIndex, modulus, exponent, checksum and
 * expiration date. Initialize checks every input, then fills DataElements in a fixed order: each
 * of the first four values is preceded by its three-digit length, followed by the checksum, the
 * inherited field separator and the six-character date. rid and pkIndex go in as text characters,
 * while modulus, exponent and checksum are turned from hex into raw bytes. Initialized becomes
 * true only after all elements are added.
 */
#region

using System;
using System.Collections.Generic;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

#endregion

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
  internal class D11Command : BaseCommand
  {
    private byte[] _rid;
    private byte[] _pkIndex;
    private byte[] _modulus;
    private byte[] _exponent;
    private byte[] _checkSum;
    /// <summary>
    /// Each length buffer holds three zero-padded decimal digits, and the date buffer holds six
    /// characters.
    /// </summary>
    private readonly byte[] _ridLength = new byte[3];
    private readonly byte[] _pkIndexLength = new byte[3];
    private readonly byte[] _modulusLength = new byte[3];
    private readonly byte[] _exponentLength = new byte[3];
    private readonly byte[] _expirationDate = new byte[6];

    public D11Command()
    {
      Initialized = false;
      Command = "D11";
      SpecifiesLength = true;
    }

    public bool Initialize(string rid, string pkIndex, string modulus, string exponent, string checkSum,
                           string expirationDate)
    {
      Initialized = false;

      try
      {
        // Only uppercase hex passes the first five checks. The date must be a two-digit day from
        // 01 to 31, a two-digit month from 01 to 12 and two year digits.
        if (!StringUtilities.ValidateFormat(rid, true, "^[0-9|A-F]+$") ||
            !StringUtilities.ValidateFormat(pkIndex, true, "^[0-9|A-F]+$") ||
            !StringUtilities.ValidateFormat(modulus, true, "^[0-9|A-F]+$") ||
            !StringUtilities.ValidateFormat(exponent, true, "^[0-9|A-F]+$") ||
            !StringUtilities.ValidateFormat(checkSum, true, "^[0-9|A-F]+$", 40) ||
            !StringUtilities.ValidateFormat(expirationDate, true, "^(0[1-9]|[12][0-9]|3[01])(0[1-9]|1[012])\\d\\d$"))
        {
          return false;
        }

        // A new list is made on each call, so calling Initialize again replaces the earlier
        // elements rather than adding to them.
        DataElements = new List<byte[]>();

        SetRid(rid);
        DataElements.Add(_ridLength);
        DataElements.Add(_rid);
        SetPkIndex(pkIndex);
        DataElements.Add(_pkIndexLength);
        DataElements.Add(_pkIndex);
        SetModulus(modulus);
        DataElements.Add(_modulusLength);
        DataElements.Add(_modulus);
        SetExponent(exponent);
        DataElements.Add(_exponentLength);
        DataElements.Add(_exponent);
        SetCheckSum(checkSum);
        DataElements.Add(_checkSum);
        DataElements.Add(_fieldSeparator);
        SetExpirationDate(expirationDate);
        DataElements.Add(_expirationDate);

        Initialized = true;
        return true;
      }
      catch
      {
        return false;
      }
    }

    private void SetRid(String value)
    {
      // The length counts characters because the value is stored as text, so a 10-character rid
      // gives "010".
      Utility.SetStringValue(value.Length.ToString().PadLeft(3, '0'), _ridLength);
      _rid = new byte[value.Length];
      Utility.SetStringValue(value, _rid);
    }

    private void SetPkIndex(String value)
    {
      Utility.SetStringValue(value.Length.ToString().PadLeft(3, '0'), _pkIndexLength);
      _pkIndex = new byte[value.Length];
      Utility.SetStringValue(value, _pkIndex);
    }

    private void SetModulus(String value)
    {
      // The length counts bytes after hex conversion, so a 256-character modulus gives "128".
      Utility.SetStringValue((value.Length/2).ToString().PadLeft(3, '0'), _modulusLength);
      _modulus = StringUtilities.GetBytesFromHexString(value);
    }

    private void SetExponent(String value)
    {
      Utility.SetStringValue((value.Length/2).ToString().PadLeft(3, '0'), _exponentLength);
      _exponent = StringUtilities.GetBytesFromHexString(value);
    }

    private void SetCheckSum(String value)
    {
      // Unlike the other values, the checksum has no length prefix and is followed by the field
      // separator.
      _checkSum = StringUtilities.GetBytesFromHexString(value);
    }

    private void SetExpirationDate(String value)
    {
      Utility.SetStringValue(value, _expirationDate);
    }
  }
}
