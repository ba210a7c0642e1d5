/*
 * Holds a pre-verification scope code and three reject flags as properties that raise
 * PropertyChanged, using the same store-then-notify setter pattern through a private Notify.
 */
using System.ComponentModel;

namespace Common.Data.Models.Merchant
{
  public class ModelVerification : INotifyPropertyChanged
  {

    #region PreVerification

    /// <summary>
    /// Starts as "B" rather than null, so a fresh instance already has a value; the setter accepts
    /// any string, including null.
    /// </summary>
    private string _preVerificationAppliesTo = "B";

    public string PreVerificationAppliesTo
    {
      get { return _preVerificationAppliesTo; }
      set
      {
        _preVerificationAppliesTo = value;
        Notify("PreVerificationAppliesTo");
      }
    }

    #endregion PreVerification

    #region VerificationSettings

    /// <summary>
    /// All three reject flags start false until set.
    /// </summary>
    private bool _rejectCvv;
    private bool _rejectAddress;
    private bool _rejectZip;

    public bool RejectCvv
    {
      get { return _rejectCvv; }
      set
      {
        _rejectCvv = value;
        Notify("RejectCvv");
      }
    }

    public bool RejectAddress
    {
      get { return _rejectAddress; }
      set
      {
        _rejectAddress = value;
        Notify("RejectAddress");
      }
    }

    public bool RejectZip
    {
      get { return _rejectZip; }
      set
      {
        _rejectZip = value;
        Notify("RejectZip");
      }
    }

    #endregion VerificationSettings

    #region PropertyChangedEventHandler

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Skips raising the event when no handler is attached, so setting a property on an unbound
    /// instance only updates its field.
    /// </summary>
    private void Notify(string propName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    #endregion PropertyChangedEventHandler
  }
}
