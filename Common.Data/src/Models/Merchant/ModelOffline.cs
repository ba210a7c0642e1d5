/*
 * Holds a set of flags, strings and one date as properties that raise PropertyChanged. Unlike the
 * INI models, it derives from no base class and implements INotifyPropertyChanged itself through a
 * private Notify. Each setter writes its field first and then raises the event with the property's
 * name, so a handler sees the new value. Nothing is validated or compared, so assigning the same
 * value raises the event again.
 */
using System;
using System.ComponentModel;

namespace Common.Data.Models.Merchant
{
  public class ModelOffline : INotifyPropertyChanged
  {
    /// <summary>
    /// Every flag starts false, the strings start null and TermsDate starts at DateTime.MinValue,
    /// so a new instance reads with all flags off.
    /// </summary>
    private bool _nornezaHasLiability;
    private bool _enableOfflineAtStartUp;
    private bool _offlineAcceptedTerms;
    private bool _offlineAutoOfflineEnabled;
    private string _xcClientAutoChainToForce;
    private string _emailAddress;
    /// <summary>
    /// TermsDate is independent of the terms name and title fields; setting one never fills in the
    /// others.
    /// </summary>
    private DateTime _termsDate;
    private string _termsXcUserName;
    private string _termsTitle;
    private string _termsUserName;
    private bool _enablePreVerification;
    private bool _offlineAllowAmex;
    private bool _offlineAllowDiners;
    private bool _offlineAllowDiscover;
    private bool _offlineAllowJcb;
    private bool _offlineAllowMasterCard;
    private bool _offlineAllowVisa;

    public bool NornezaHasLiability
    {
      get { return _nornezaHasLiability; }
      set
      {
        _nornezaHasLiability = value;
        Notify("NornezaHasLiability");
      }
    }

    public bool EnableOfflineAtStartUp
    {
      get { return _enableOfflineAtStartUp; }
      set
      {
        _enableOfflineAtStartUp = value;
        Notify("EnableOfflineAtStartUp");
      }
    }

    public bool OfflineAcceptedTerms
    {
      get { return _offlineAcceptedTerms; }
      set
      {
        _offlineAcceptedTerms = value;
        Notify("OfflineAcceptedTerms");
      }
    }

    public bool OfflineAutoOfflineEnabled
    {
      get { return _offlineAutoOfflineEnabled; }
      set
      {
        _offlineAutoOfflineEnabled = value;
        Notify("OfflineAutoOfflineEnabled");
      }
    }

    /// <summary>
    /// Stored as a string with no check, so null, empty and any text are all kept as given.
    /// </summary>
    public string XcClientAutoChainToForce
    {
      get { return _xcClientAutoChainToForce; }
      set
      {
        _xcClientAutoChainToForce = value;
        Notify("XcClientAutoChainToForce");
      }
    }

    public string TermsUserName
    {
      get { return _termsUserName; }
      set
      {
        _termsUserName = value;
        Notify("TermsUserName");
      }
    }

    public string TermsTitle
    {
      get { return _termsTitle; }
      set
      {
        _termsTitle = value;
        Notify("TermsTitle");
      }
    }

    public string TermsXcUserName
    {
      get { return _termsXcUserName; }
      set
      {
        _termsXcUserName = value;
        Notify("TermsXcUserName");
      }
    }

    public DateTime TermsDate
    {
      get { return _termsDate; }
      set
      {
        _termsDate = value;
        Notify("TermsDate");
      }
    }

    /// <summary>
    /// The email is not checked for format; any string, including null, is stored.
    /// </summary>
    public string EmailAddress
    {
      get { return _emailAddress; }
      set
      {
        _emailAddress = value;
        Notify("EmailAddress");
      }
    }

    public bool EnablePreVerification
    {
      get { return _enablePreVerification; }
      set
      {
        _enablePreVerification = value;
        Notify("EnablePreVerification");
      }
    }

    /// <summary>
    /// Each card brand has its own flag and notification, and there is no combined property, so a
    /// listener must watch each name it cares about.
    /// </summary>
    public bool OfflineAllowAmex
    {
      get { return _offlineAllowAmex; }
      set
      {
        _offlineAllowAmex = value;
        Notify("OfflineAllowAmex");
      }
    }

    public bool OfflineAllowDiners
    {
      get { return _offlineAllowDiners; }
      set
      {
        _offlineAllowDiners = value;
        Notify("OfflineAllowDiners");
      }
    }

    public bool OfflineAllowDiscover
    {
      get { return _offlineAllowDiscover; }
      set
      {
        _offlineAllowDiscover = value;
        Notify("OfflineAllowDiscover");
      }
    }

    public bool OfflineAllowJcb
    {
      get { return _offlineAllowJcb; }
      set
      {
        _offlineAllowJcb = value;
        Notify("OfflineAllowJcb");
      }
    }

    public bool OfflineAllowMasterCard
    {
      get { return _offlineAllowMasterCard; }
      set
      {
        _offlineAllowMasterCard = value;
        Notify("OfflineAllowMasterCard");
      }
    }

    public bool OfflineAllowVisa
    {
      get { return _offlineAllowVisa; }
      set
      {
        _offlineAllowVisa = value;
        Notify("OfflineAllowVisa");
      }
    }

    /// <summary>
    /// Raised by Notify after a setter stores its value; null while nothing is subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged only when at least one handler is attached; with none, a setter just
    /// stores its value. The string must match the property name exactly for bindings to refresh.
    /// </summary>
    private void Notify(string propName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }
  }
}
