/*
 * Model for one INI file holding a single PrimaryUrl setting; its setter stores the value, then
 * passes the name to the base's Notify.
 */
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
  public class ModelTranCentralIni : IniFileUtilities
  {
    private string _primaryUrl;
    public string PrimaryUrl
    {
      get { return _primaryUrl; }
      set
      {
        _primaryUrl = value;
        Notify("PrimaryUrl");
      }
    }

    public ModelTranCentralIni(string iniFilePath) : base(iniFilePath)
    { }
  }
}
