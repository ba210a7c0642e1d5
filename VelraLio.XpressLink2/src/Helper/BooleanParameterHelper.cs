/*
 * Normalizes a fixed set of boolean settings in LibraryManager.Parameters and provides a lenient
 * boolean parser. CleanUpLibrary walks the default table. It fills blank values with the default
 * and uses TryParseBool to rewrite readable values as upper-case TRUE or FALSE. Callers reach a
 * shared instance through Utility, and tests can replace that instance with InjectForUnitTesting.
 */
using System.Collections.Generic;
using Common.Utilities;
using Common.Utilities.Logging;
using Ninject;
using Ioc = Common.Utilities.Ioc;

namespace VelraLio.XpressLink2.Helper
{
    internal class BooleanParameterHelper : IBooleanParameterHelper
    {
        private readonly GenericLogger _logger;

        // This is used for unit testing purposes only.  This is a singleton interface.
        private static IBooleanParameterHelper _utility;

        /// <summary>
        /// Each read builds a fresh dictionary, so nothing a caller does to it affects later reads.
        /// Every listed key defaults to true.
        /// </summary>
        private static Dictionary<string, bool> DefaultValues
        {
            get
            {
                return new Dictionary<string, bool>
                {
                    {"ALLOWDUPLICATES", true},
                    {"ALLOWKEYEDFALLBACK", true},
                    {"CHECKVERIFY", true},
                    {"CREATECHECKALIAS", true},
                    {"DISPLAYREFUND", true},
                    {"PARTIALAPPROVALSUPPORT", true},
                    {"PURCHASECARD", true},
                    {"RECURRING", true},
                    {"RECEIPTPRINTTIPLINE", true},
                    {"SUPPRESSUI", true},
                    {"SUPPRESSUIPROMPTS", true},
                    {"PROMPTCASHBACK", true}
                };
            }
        }

        public static IBooleanParameterHelper Utility
        {
            // Creates the instance with the container-backed constructor on first read and returns
            // that same instance afterwards, unless InjectForUnitTesting has stored another one.
            get { return _utility ?? (_utility = new BooleanParameterHelper()); }
        }

        /// <summary>
        /// This method is only to be used by unit test code.  Never to be called internally.
        /// </summary>
        /// <param name="utility">Interface to passin for dependency injection.</param>
        internal static void InjectForUnitTesting(IBooleanParameterHelper utility)
        {
            _utility = utility;
        }

        public BooleanParameterHelper(GenericLogger logger)
        {
            _logger = logger;
        }

        public BooleanParameterHelper()
        {
            _logger = Ioc.Container.Get<GenericLogger>("Xpress");
        }

        public void CleanUpLibrary()
        {
            // Keys that are missing from Parameters are never added; only keys already present are
            // changed.
            foreach (var pair in DefaultValues)
            {
                if (LibraryManager.Parameters.ContainsKey(pair.Key))
                {
                    if (string.IsNullOrWhiteSpace(LibraryManager.Parameters[pair.Key]))
                    {
                        _logger.LogWarning($"No Value Suplied for {pair.Key}, using default value {pair.Value}");
                        // A blank ALLOWDUPLICATES, for example, becomes "TRUE", because
                        // true.ToString() gives "True" and ToUpper turns that into "TRUE".
                        LibraryManager.Parameters[pair.Key] = pair.Value.ToString().ToUpper();
                    }
                    else
                    {
                        bool parsedValue;
                        // Values that TryParseBool can't read, such as "2", are left as supplied.
                        // Readable ones are rewritten in canonical form, so "y" becomes "TRUE",
                        // and the warning is logged even when the value was already "TRUE".
                        if (TryParseBool(LibraryManager.Parameters[pair.Key], out parsedValue))
                        {
                            _logger.LogWarning($"Value Suplied for {pair.Key}, {LibraryManager.Parameters[pair.Key]} was updated to be {parsedValue.ToString().ToUpper()}");
                            LibraryManager.Parameters[pair.Key] = parsedValue.ToString().ToUpper();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matching ignores case because the input is upper-cased first, so "yes" and "YES" both
        /// give true. parsedValue is false whenever the method returns false, so callers must check
        /// the return value to tell "no" apart from unreadable text.
        /// </summary>
        public bool TryParseBool(string inputValue, out bool parsedValue)
        {
            if (string.IsNullOrWhiteSpace(inputValue))
            {
                parsedValue = false;
                return false;
            }

            switch (inputValue.ToUpper())
            {
                case "0":
                case "N":
                case "NO":
                case "F":
                case "FALSE":
                    parsedValue = false;
                    return true;

                case "1":
                case "Y":
                case "YES":
                case "T":
                case "TRUE":
                    parsedValue = true;
                    return true;

                default:
                    parsedValue = false;
                    return false;
            }
        }
    }
}
