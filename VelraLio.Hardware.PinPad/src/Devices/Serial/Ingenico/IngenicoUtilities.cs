using System.Linq;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico {
    /// <summary>
    /// Utility functions related to Ingenico and its devices
    /// </summary>
    internal class IngenicoUtilities : IIngenicoUtilities {

        /// <summary>
        /// Converts the passed in RBA version value into an int that we can use for comparison
        /// </summary>
        /// <param name="rbaVersionNumber">
        /// A string representing the present RBA version number in 4 alphanumeric digits
        /// </param>
        /// <returns>
        /// An number that can be used directly used as the RBA version
        /// </returns>
        public int ParseRBAVersionNumber(string rbaVersionNumber) {
            // A null string throws NullReferenceException here rather than returning 0.
            if (rbaVersionNumber.Length != 4) {
                return 0; //This sets the version below any minimum RBA version.
            }
            int majorVersion;
            // If the first two characters are not digits, TryParse leaves majorVersion at 0 and
            // parsing carries on.
            int.TryParse(rbaVersionNumber.Substring(0, 2), out majorVersion);
            char middleVersionDigit = char.Parse(rbaVersionNumber.Substring(2, 1));
            char minorVersionDigit = char.Parse(rbaVersionNumber.Substring(3, 1));
            int middleVersion = GetValueOfIngenicoCharSet(middleVersionDigit);
            int minorVersion = GetValueOfIngenicoCharSet(minorVersionDigit);
            // Each character is worth up to 84, so each place is a hundred times the next.
            // Example: "230Q" gives major 23, middle '0' = 0 and minor 'Q' = 26, so 23*10000 +
            // 0*100 + 26 = 230026.
            return majorVersion * 10000 + middleVersion * 100 + minorVersion;
        }

        /// <summary>
        /// Converts the char passed into its value in the Ingenico Character Set
        /// </summary>
        /// <param name="character">
        /// A single character that we want to know the numerical value of
        /// </param>
        /// <returns>
        /// The position of the character in the Ingenico character set, or 0 if it is not found.
        /// </returns>
        private int GetValueOfIngenicoCharSet(char character) {
            // The value is the character's index in this string: '0'-'9' are 0-9, 'A' is 10 and
            // 'Z' is 35. FindIndex returns -1 for a missing character, which the check below turns
            // into 0, the same value as '0'.
            int valueOfIngenicoCharacter = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~".ToCharArray().ToList()
                                            .FindIndex(c => c == character);
            if (valueOfIngenicoCharacter <= 0) {//if the char is not in the character set, return 0.
                return 0;
            }
            return valueOfIngenicoCharacter;
        }
    }
}
