/*
 * Typed model of one INI file's settings, built on IniFileUtilities. The constructor hands the
 * file path to the base. Every setter stores the value and then calls the base's Notify with the
 * exact property name, so a renamed property needs its string updated too.
 */
using System;
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
  public class ModelConcordIni : IniFileUtilities
  {
    private string _applicationId;
    private string _serverLocation;
    private bool _localTransactionFile;
    private bool _useSystemGeneratedReferenceNumbers;
    private int _systemReferenceNumber;

    public ModelConcordIni(string iniFilePath)
      : base(iniFilePath)
    { }

    public string ApplicationId
    {
      get { return _applicationId; }
      set
      {
        _applicationId = value;
        Notify("ApplicationId");
      }
    }

    public string ServerLocation
    {
      get { return _serverLocation; }
      set
      {
        _serverLocation = value;
        Notify("ServerLocation");
      }
    }

    public bool LocalTransactionFile
    {
      get { return _localTransactionFile; }
      set
      {
        _localTransactionFile = value;
        Notify("LocalTransactionFile");
      }
    }

    public bool UseSystemGeneratedReferenceNumbers
    {
      get { return _useSystemGeneratedReferenceNumbers; }
      set
      {
        _useSystemGeneratedReferenceNumbers = value;
        Notify("UseSystemGeneratedReferenceNumbers");
      }
    }

    /// <summary>
    /// Kept as a plain int with no range check, so zero (the default) and negative values are
    /// stored as given.
    /// </summary>
    public int SystemReferenceNumber
    {
      get { return _systemReferenceNumber; }
      set
      {
        _systemReferenceNumber = value;
        Notify("SystemReferenceNumber");
      }
    }
  }
}
