/*
 * Plain holder for the results of a card read: track and card fields as strings, the tip as an
 * int, error text, and raw bytes for each EmvTags key.
 */
using System.Collections.Generic;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Emv
{
  public class EmvResultData
  {
    public string TrackData;

    public string Track1;

    public string Track2;

    public string Track3;

    public string CCNum;

    public string ExpMonth;

    public string ExpYear;

    public string Name;

    public int TipAmount;

    public string ErrorString;

    public Dictionary<EmvTags, byte[]> Tags = new Dictionary<EmvTags, byte[]>();
  }
}
