/*
 * Typed model of one INI file's many connection, logging and scheduling settings, built on
 * IniFileUtilities. The constructor only passes the file path to the base, and the fields hold
 * language defaults until properties are set. Each setter assigns its backing field and then calls
 * the base's Notify with the property's name, in that order, so anything reacting to the
 * notification reads the new value. No setter validates, converts or compares, so repeating a
 * value still notifies.
 */
using System;
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
  public class ModelGpnHdaIni : IniFileUtilities
  {
    /// <summary>
    /// Several values that look numeric or address-like (IpPort, DialAttempts, PrimaryModemSpeed)
    /// are strings, so any parsing and range checks happen outside this class.
    /// </summary>
    private string _connectionType;
    private string _commTypePrimary;
    private string _commTypeSecondary;
    private string _ipAddress;
    private string _ipPort;
    private string _ipType;
    private string _ipsslAddressPrimary;
    private string _ipsslAddressSecondary;
    private string _lastConnectedUrl;
    private string _line;
    private string _dialAttempts;
    /// <summary>
    /// The only int setting; unset it reads 0, and no range is enforced.
    /// </summary>
    private int _holdLineTime;
    private string _primaryModemSpeed;
    private string _ccAuthPrimary;
    private string _ccAuthSecondary;
    private string _applicationId;
    private string _sysInfo;
    private string _log;
    private string _ipLog;
    private bool _offlineProcessing;
    /// <summary>
    /// The three DateTime fields default to DateTime.MinValue until set, so an unset time cannot be
    /// told apart from that exact value.
    /// </summary>
    private DateTime _tranFileBackupTime;
    private bool _autoReview;
    private bool _giftAutoBatchClose;
    private DateTime _reviewTime;
    private DateTime _giftBatchCloseTime;
    private bool _partialApprovalSupport;

    /// <summary>
    /// The constructor body is empty; the path goes only to the base class.
    /// </summary>
    public ModelGpnHdaIni(string iniFilePath)
      : base(iniFilePath)
    { }

    /// <summary>
    /// ConnectionType and the CommType properties are free strings; nothing here restricts them to
    /// a fixed set of values.
    /// </summary>
    public string ConnectionType
    {
      get { return _connectionType; }
      set
      {
        _connectionType = value;
        Notify("ConnectionType");
      }
    }

    public string CommTypePrimary
    {
      get { return _commTypePrimary; }
      set
      {
        _commTypePrimary = value;
        Notify("CommTypePrimary");
      }
    }

    public string CommTypeSecondary
    {
      get { return _commTypeSecondary; }
      set
      {
        _commTypeSecondary = value;
        Notify("CommTypeSecondary");
      }
    }

    public string IpAddress
    {
      get { return _ipAddress; }
      set
      {
        _ipAddress = value;
        Notify("IpAddress");
      }
    }

    public string IpPort
    {
      get { return _ipPort; }
      set
      {
        _ipPort = value;
        Notify("IpPort");
      }
    }

    public string IpType
    {
      get { return _ipType; }
      set
      {
        _ipType = value;
        Notify("IpType");
      }
    }

    /// <summary>
    /// Primary and secondary addresses are separate properties; this class does not pick between
    /// them or fall back from one to the other.
    /// </summary>
    public string IpsslAddressPrimary
    {
      get { return _ipsslAddressPrimary; }
      set
      {
        _ipsslAddressPrimary = value;
        Notify("IpsslAddressPrimary");
      }
    }

    public string IpsslAddressSecondary
    {
      get { return _ipsslAddressSecondary; }
      set
      {
        _ipsslAddressSecondary = value;
        Notify("IpsslAddressSecondary");
      }
    }

    public string LastConnectedUrl
    {
      get { return _lastConnectedUrl; }
      set
      {
        _lastConnectedUrl = value;
        Notify("LastConnectedUrl");
      }
    }

    public string Line
    {
      get { return _line; }
      set
      {
        _line = value;
        Notify("Line");
      }
    }

    public string DialAttempts
    {
      get { return _dialAttempts; }
      set
      {
        _dialAttempts = value;
        Notify("DialAttempts");
      }
    }

    public int HoldLineTime
    {
      get { return _holdLineTime; }
      set
      {
        _holdLineTime = value;
        Notify("HoldLineTime");
      }
    }

    public string PrimaryModemSpeed
    {
      get { return _primaryModemSpeed; }
      set
      {
        _primaryModemSpeed = value;
        Notify("PrimaryModemSpeed");
      }
    }

    public string CcAuthPrimary
    {
      get { return _ccAuthPrimary; }
      set
      {
        _ccAuthPrimary = value;
        Notify("CcAuthPrimary");
      }
    }

    public string CcAuthSecondary
    {
      get { return _ccAuthSecondary; }
      set
      {
        _ccAuthSecondary = value;
        Notify("CcAuthSecondary");
      }
    }

    public string ApplicationId
    {
      get { return _applicationId; }
      set
      {
        _applicationId = value;
        Notify("ApplicationId");
      }
    }

    public string SysInfo
    {
      get { return _sysInfo; }
      set
      {
        _sysInfo = value;
        Notify("SysInfo");
      }
    }

    public string Log
    {
      get { return _log; }
      set
      {
        _log = value;
        Notify("Log");
      }
    }

    public string IpLog
    {
      get { return _ipLog; }
      set
      {
        _ipLog = value;
        Notify("IpLog");
      }
    }

    public bool OfflineProcessing
    {
      get { return _offlineProcessing; }
      set
      {
        _offlineProcessing = value;
        Notify("OfflineProcessing");
      }
    }

    /// <summary>
    /// Stored as a full DateTime even where only a time of day may matter; the setter keeps the
    /// date part as given.
    /// </summary>
    public DateTime TranFileBackupTime
    {
      get { return _tranFileBackupTime; }
      set
      {
        _tranFileBackupTime = value;
        Notify("TranFileBackupTime");
      }
    }

    public bool AutoReview
    {
      get { return _autoReview; }
      set
      {
        _autoReview = value;
        Notify("AutoReview");
      }
    }

    /// <summary>
    /// ReviewTime is set separately from AutoReview; setting the flag does not change the time, or
    /// the reverse.
    /// </summary>
    public DateTime ReviewTime
    {
      get { return _reviewTime; }
      set
      {
        _reviewTime = value;
        Notify("ReviewTime");
      }
    }

    public bool GiftAutoBatchClose
    {
      get { return _giftAutoBatchClose; }
      set
      {
        _giftAutoBatchClose = value;
        Notify("GiftAutoBatchClose");
      }
    }

    /// <summary>
    /// Same pairing as ReviewTime: GiftBatchCloseTime and GiftAutoBatchClose change independently,
    /// and each raises only its own notification.
    /// </summary>
    public DateTime GiftBatchCloseTime
    {
      get { return _giftBatchCloseTime; }
      set
      {
        _giftBatchCloseTime = value;
        Notify("GiftBatchCloseTime");
      }
    }

    public bool PartialApprovalSupport
    {
      get { return _partialApprovalSupport; }
      set
      {
        _partialApprovalSupport = value;
        Notify("PartialApprovalSupport");
      }
    }
  }
}
