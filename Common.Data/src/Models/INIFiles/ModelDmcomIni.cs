/*
 * Model for one INI file with a single setting, PrimaryIpUrl, whose setter stores the value and
 * passes its name to the base class's Notify.
 */
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
  public class ModelDmcomIni : IniFileUtilities
  {
    protected const string Dmwebtranserver = "https://www.giftgateway.example:11508/Gateway/";

    public ModelDmcomIni(string iniFilePath)
      : base(iniFilePath)
    { }

    private string _primaryIpUrl;
    public string PrimaryIpUrl
    {
      get { return _primaryIpUrl; }
      set
      {
        _primaryIpUrl = value;
        Notify("PrimaryIpUrl");
      }
    }

    private string _log;
  }
}
