/*
 * Holds one INI file's settings as typed properties. The constructor passes the path to the
 * IniFileUtilities base. Each setter stores its value and then passes the property's own name to
 * the base's Notify. Setters do no validation or conversion, and they notify on every assignment,
 * even when the value is unchanged.
 */
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
  public class ModelCamCommerceIni : IniFileUtilities
  {
    /// <summary>
    /// Fields start at the language defaults (null strings, false flags, UpdateDay 0) until a
    /// caller sets the matching property.
    /// </summary>
    private string _url;
    private string _userId;
    private string _pw;
    private bool _passiveFtp;
    private bool _enableAutoUpdate;
    private int _updateDay;
    private bool _enableIias;

    public ModelCamCommerceIni(string iniFilePath)
      : base(iniFilePath)
    { }

    public string Url
    {
      get { return _url; }
      set
      {
        _url = value;
        Notify("Url");
      }
    }

    public string UserId
    {
      get { return _userId; }
      set
      {
        _userId = value;
        Notify("UserId");
      }
    }

    public string Pw
    {
      get { return _pw; }
      set
      {
        _pw = value;
        Notify("Pw");
      }
    }

    public bool PassiveFtp
    {
      get { return _passiveFtp; }
      set
      {
        _passiveFtp = value;
        Notify("PassiveFtp");
      }
    }

    public bool EnableAutoUpdate
    {
      get { return _enableAutoUpdate; }
      set
      {
        _enableAutoUpdate = value;
        Notify("EnableAutoUpdate");
      }
    }

    public int UpdateDay
    {
      get { return _updateDay; }
      set
      {
        _updateDay = value;
        Notify("UpdateDay");
      }
    }

    public bool EnableIias
    {
      get { return _enableIias; }
      set
      {
        _enableIias = value;
        Notify("EnableIias");
      }
    }
  }
}
