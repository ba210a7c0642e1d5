using System;
using System.Linq;
using System.Collections.Generic;

namespace RcmInstallHelper
{
    internal static class CommandLineArgsUtilities
    {
        private static Dictionary<string, string> _commandArgs = new Dictionary<string, string>();

        public static void AssignEventArgs(string args)
        {
            // Null or blank input leaves the earlier dictionary in place, which starts empty.
            if (! string.IsNullOrWhiteSpace(args))
            {
                // Splits on the first colon only, so "Key:a:b" keeps "a:b" and "Key:"
                // maps to an empty value. Keys are upper-cased, so names differing only in case
                // collide and ToDictionary throws on the duplicate.
                _commandArgs = SplitOnSpace(args)
                                    .Select(s => s.Split(new[] { ':' }, 2))
                                    .ToDictionary(s => s[0].ToUpper(), s => s[1]);
            }
        }

        public static bool CheckArgExists(string argName)
        {
            return _commandArgs.ContainsKey(argName.ToUpper());
        }

        public static string ReturnArgValue(string argName)
        {
            // Throws KeyNotFoundException for an absent name, so callers check CheckArgExists
            // first.
            return _commandArgs[argName.ToUpper()];
        }

        public static void RemoveArg(string argName)
        {
            if (_commandArgs.ContainsKey(argName.ToUpper()))
                _commandArgs.Remove(argName.ToUpper());
        }

        /// <summary>
        /// Splits a string on spaces, but ignores spaces in quotes
        /// </summary>
        /// <param name="line">The line to parse</param>
        /// <returns>The split out portions of the string.</returns>
        public static List<string> SplitOnSpace(string line)
        {
            var chars = line.ToCharArray();
            var cmds = new List<string>();
            var inQuote = false;
            var skipEscapedChar = false;
            var curCmd = "";
            // Only an escaped quote is copied into a token. A backslash is dropped and sets the
            // flag, so a second backslash or a quote right after it is kept as text.
            foreach (var c in chars)
            {
                if (c == '\"' && inQuote && !skipEscapedChar)
                {
                    inQuote = false;
                    continue;
                }
                if (c == '\"' && !skipEscapedChar)
                {
                    inQuote = true;
                    continue;
                }
                if (c == '\\' && !skipEscapedChar)
                {
                    skipEscapedChar = true;
                    continue;
                }

                skipEscapedChar = false;

                if ((c == ' ' || c == '\t' || c == '\n' || c == '\r') && !inQuote)
                {
                    if (!string.IsNullOrWhiteSpace(curCmd))
                        cmds.Add(curCmd.Trim());
                    curCmd = "";
                    continue;
                }
                curCmd += c;
            }
            if (!string.IsNullOrWhiteSpace(curCmd))
                cmds.Add(curCmd.Trim());
            // Tokens without a colon are dropped, which guarantees the s[1] read in
            // AssignEventArgs. Example: a "b c" d:e gives only "d:e".
            return cmds.Where(s => s.Contains(":")).ToList();
        }
    }
}
