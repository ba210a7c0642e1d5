using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities.Utilities;

namespace VelraLio.XpressLink2.Helper
{
    /// <summary>
    /// Shared static state for one transaction. Parameters and Results are process-wide and never
    /// synchronized, so concurrent callers see and change the same data.
    /// </summary>
    internal static class LibraryManager
    {
        #region Internal Members

        private static Dictionary<string, string> _parameters;
        public static Dictionary<string, string> Parameters
        {
            // Lazily creates an empty dictionary, so reads never return null. Setting null is
            // allowed and just causes a fresh empty dictionary on the next read.
            get { return _parameters ?? (_parameters = new Dictionary<string, string>()); }
            set { _parameters = value; }
        }

        private static XpressLinkResults _results;
        public static XpressLinkResults Results
        {
            get { return _results ?? (_results = new XpressLinkResults()); }
            set { _results = value; }
        }

        /// <summary>
        /// Delete parameter from parameter list
        /// </summary>
        /// <param name="parameterName">Name of parameter</param>
        /// <returns>If has deleted, return true; hasn't, return false</returns>
        public static bool RemoveParameter(string parameterName)
        {
            if (parameterName == null) return false;

            return Parameters.Remove(parameterName);
        }

        public static bool GetBooleanParameterValue(string parameterName)
        {
            var result = false;
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                return false;
            }
            if (!Parameters.ContainsKey(parameterName))
            {
                return false;
            }
            // Throws instead of returning false when the value is present but not a recognised
            // boolean, so a malformed flag fails loudly rather than silently reading as false.
            if (BooleanParameterHelper.Utility.TryParseBool(Parameters[parameterName],out result))
            {
                return result;
            }
            throw new Exception($"Invalid Feild Format : {parameterName}, could not identify True/False from {Parameters[parameterName]}");
        }

        /// <summary>
        /// Build the parameter to list, send to pinpad.
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <param name="value">parameter value</param>
        /// <returns>If parameter is exist, return false; if don't, return true. </returns>
        public static bool AddOrSetParameter(string paramName, string value)
        {
            // Returns false when an existing value was overwritten and true when a new key was
            // added. A null paramName throws here.
            if (Parameters.ContainsKey(paramName.ToString()))
            {
                Parameters[paramName] = value;
                return false;
            }
            Parameters.Add(paramName, value);
            return true;
        }
        #endregion
    }
}
