using System;
using System.Collections.Generic;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Reads a request in the XpressLink "/NAME:value /NAME:value" form into a dictionary whose
    /// names ignore case. Quoted values may hold spaces; the first of repeated names is kept.
    /// </summary>
    internal static class ParseXpressLinkFormat
    {
        public static Dictionary<string, string> GetParameters(string parameters)
        {
            var retVal = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var item in StringUtilities.SplitOnSpace(parameters))
            {
                var name = item.Before(":");
                if (name == null || !name.StartsWith("/") || name.Length == 1) continue;
                name = name.Substring(1);
                if (!retVal.ContainsKey(name))
                {
                    retVal.Add(name, (item.After(":") ?? string.Empty).Trim('"', ' '));
                }
            }
            return retVal;
        }
    }
}
