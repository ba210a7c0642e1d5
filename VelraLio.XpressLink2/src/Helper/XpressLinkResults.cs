/*
 * Holds named result values for a request and renders them as an XML response, with helpers that
 * set the RESULT and RESULTMSG codes. Values go into a private dictionary through AddResult, and
 * GetResultsAsXml filters them and upper-cases their names into elements. The root element is
 * chosen by RequestRootElementName. The Report methods write to LibraryManager.Results, not to the
 * instance they are called on. Codes used: 0 success, 1 unsupported, 3 cancelled, 4 failure, 5 no
 * device, 101 data validation and 102 request format.
 */
using Common.Utilities.Security.Data;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace VelraLio.XpressLink2.Helper
{
  internal class XpressLinkResults:ICloneable
  {
    private const string DefaultMethodName = "Function";

    /// <summary>
    /// Caution: This dictionary object should only be directly modified when 
    /// transitioning from one object to another. Use one of the other methods
    /// to add or modify results otherwise.
    /// </summary>
    internal Dictionary<string, object> ResultsDictionary
    {
      get { return _results; }
      set { _results = value; }
    }

    /// <summary>
    /// Not written to the XML output; Clone copies it through its own Clone, while
    /// CopyXpressLinkResults leaves it untouched.
    /// </summary>
    public SecureCardData ResultsCardData;

    #region Public Methods
    /// <summary>
    /// Add/Update result.
    /// </summary>
    /// <param name="name">The name of the result.</param>
    /// <param name="value">The value of the result.</param>
    public void AddResult(String name, object value)
    {
      // Adding an existing name overwrites its value instead of throwing, as Dictionary.Add would.
      if (_results.ContainsKey(name))
      {
        _results[name] = value;
      }
      else
      {
        _results.Add(name, value);
      }
    }

    public void DeleteResult(String name)
    {
      // Deleting a name that is absent does nothing.
      if (_results.ContainsKey(name))
      {
        _results.Remove(name);
      }
    }

    public void ClearAllResults()
    {
      _results.Clear();
    }
    
    /// <summary>
    /// Only a case-insensitive "REQUEST" changes the XML root to RESPONSE; any other value,
    /// including this default, gives XLinkEMVResult.
    /// </summary>
    public string RequestRootElementName="XLINKEMVREQUEST"; //default; 
    public object GetResult(string name)
    {
      if (_results.ContainsKey(name))
      {
        object rValue = _results[name];
        // Missing names and null values both come back as an empty string, so callers never
        // receive null.
        return (rValue == null) ? "" : rValue;
      }
      return "";
    }

    public string GetResultsAsXml()
    {
      XmlDocument document = new XmlDocument();

      XmlNode root;
      if (RequestRootElementName.ToUpper() == "REQUEST")
      {
        // results
        root = document.CreateElement("RESPONSE"); 
      }
      else
      {
        // legacy
        root = document.CreateElement("XLinkEMVResult");
      }
      document.AppendChild(root);

      if (_results != null)
      {
        foreach (KeyValuePair<string, object> keyedItem in _results)
        {
          try
          {
            // Entries are skipped when AllowedResultField rejects them or their key starts with #.
            // Example: AuthCode = "123" becomes an AUTHCODE element with text 123.
            if (!AllowedResultField(keyedItem)) continue;

            if (keyedItem.Key.StartsWith("#")) continue;

            // A key that is not a valid XML name makes CreateElement throw, and the catch drops
            // only that entry.
            XmlNode node = document.CreateElement(keyedItem.Key.ToUpper());
            node.InnerText = GetValueAsString(keyedItem.Value);
            root.AppendChild(node);
          }
          catch (Exception)
          {
            //This suppresses the exception that should never occur when results are being moved.
          }
        }
      }

      // The output is tab-indented and returned as the StringWriter's text.
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.IndentChars = ("\t");
      using (var resultsStream = new System.IO.StringWriter())
      {
        using (var resultSWriter = XmlWriter.Create(resultsStream,settings))
        {
          document.WriteTo(resultSWriter);
          resultSWriter.Flush();
          return resultsStream.GetStringBuilder().ToString();
        }
      }
    }

    /// <summary>
    /// Rejects values that render empty, a TIPAMOUNT of exactly "0.00" and any DEDICATEDFILENAME
    /// entry.
    /// </summary>
    private static bool AllowedResultField(KeyValuePair<string, object> result)
    {
      if (String.IsNullOrEmpty(GetValueAsString(result.Value))) return false;

      if (result.Key=="TIPAMOUNT"&&GetValueAsString(result.Value)=="0.00") return false;

      if (result.Key == "DEDICATEDFILENAME") return false;

      return true;
    }

    private static string GetValueAsString(object value)
    {
      if (value == null)
      {
        return "";
      }

      // An EMV tag dictionary becomes one line per tag: the tag name, two tabs, then its printable
      // value.
      var valueAsEmvTags = value as Dictionary<EmvTags, byte[]>;
      if (valueAsEmvTags != null)
      {
        var sb = new StringBuilder();
        foreach (var item in valueAsEmvTags)
        {
          sb.AppendLine(Common.Utilities.Utilities.EmvUtilities.GetNameFromTag(item.Key) + ":\t\t" + Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(item.Key, item.Value));
        }
        return sb.ToString();
      }

      return value.ToString();
    }

    public object Clone()
    {
      var copyObject = new XpressLinkResults();
      foreach (var item in _results)
      {
        // The new dictionary holds the same value references, so mutable values are shared with
        // the original; only ResultsCardData is cloned.
        copyObject._results.Add(item.Key,item.Value);
      }
      copyObject.ResultsCardData = ResultsCardData == null
                                     ? null
                                     : (SecureCardData)ResultsCardData.Clone();
      return copyObject;
    }

    public void CopyXpressLinkResults(XpressLinkResults resultsDest)
    {
      // Replaces the destination's entries rather than merging them; its ResultsCardData and
      // RequestRootElementName are left as they are.
      resultsDest._results.Clear();
      foreach (var item in _results)
      {
        resultsDest._results.Add(item.Key, item.Value);
      }
    }

    /// <summary>
    /// Set result to transaction cancellation.
    /// </summary>
    public void ReportCancellation()
    {
      LibraryManager.Results.AddResult("RESULT", "3");
      LibraryManager.Results.AddResult("RESULTMSG", "Transaction Cancelled");
    }
    public void ReportDataValidationError(string message)
    {
      LibraryManager.Results.AddResult("RESULT", "101");
      LibraryManager.Results.AddResult("RESULTMSG", message);
    }
    public void ReportInvalidRequestFormatError(string message)
    {
      LibraryManager.Results.AddResult("RESULT", "102");
      LibraryManager.Results.AddResult("RESULTMSG", message);
    }
    
    public void ReportGeneralError(string message)
    {
      LibraryManager.Results.AddResult("RESULT", "4");
      LibraryManager.Results.AddResult("RESULTMSG", message);
    }

    public void ReportSuccess(string methodName = DefaultMethodName, string successMessage = "Success")
    {
      LibraryManager.Results.AddResult("RESULT", "0");
      LibraryManager.Results.AddResult("RESULTMSG", successMessage);
    }

    public bool ReportGenericResponse(string resultCode, string methodName = DefaultMethodName)
    {
      // Returns true only for "0". Any unlisted code, such as "2", is reported as 4 with a message
      // like "Sale failed.  Unknown result code".
      switch (resultCode)
      {
        case "0": //success
          ReportSuccess(methodName);
          return true;
        case "1": //Unsupported
          LibraryManager.Results.AddResult("RESULT", "1");
          LibraryManager.Results.AddResult("RESULTMSG", methodName + " is not supported by the current device.");
          return false; //unsuccessful result
        case "3":
          LibraryManager.Results.AddResult("RESULT", "3");
          LibraryManager.Results.AddResult("RESULTMSG", methodName + " was cancelled.");
          return false; //unsuccessful result
        case "5":
          LibraryManager.Results.AddResult("RESULT", "5");
          LibraryManager.Results.AddResult("RESULTMSG", methodName + " could not be completed because no device was configured.");
          return false; //unsuccessful result
        default: //general failure
          ReportFailure("Unknown result code", methodName);
          return false; //unsuccessful result
      }
    }

    /// <summary>
    /// Allows exceptions to exit the library properly.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="methodName"></param>
    public void ReportException(Exception ex, string methodName = DefaultMethodName)
    {
      if (ex != null)
      {
        // Debug-secure builds append the full exception text, including the stack trace, after the
        // message; otherwise only the message is used. A null exception reports nothing.
        if (Common.Utilities.Settings.Mode.isDebugSecure)
        {
          ReportFailure("Exception: " + ex.Message + Environment.NewLine + ex, methodName);
        }
        else
        {
          ReportFailure("Exception: " + ex.Message, methodName);
        }
      }
    }

    public void ReportFailure(string extendedDescription, string methodName = DefaultMethodName)
    {
      LibraryManager.Results.AddResult("RESULT", "4");
      // A null method name falls back to "Function". Example: ReportFailure("Timeout", "Sale")
      // sets RESULT to 4 and RESULTMSG to "Sale failed.  Timeout"; a blank description leaves just
      // "Sale failed.".
      if (methodName == null) methodName = DefaultMethodName; 
      string message = methodName + " failed.";
      if (!String.IsNullOrWhiteSpace(extendedDescription))
      {
        message += "  " + extendedDescription;
      }
      LibraryManager.Results.AddResult("RESULTMSG", message);
    }
    #endregion

    #region Private Members
    private Dictionary<string, object> _results = new Dictionary<string, object>();
    #endregion
  }
}
