/*
 * Builds the S16 command that sets the pin pad language from a single code character. Spanish
 * sends "1" and every other language "0"; SpecifiesLength is set false here.
 */
using Common.Utilities.Security.Data;
using System.Globalization;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class S16Command : BaseCommand
    {
      
        private readonly byte[] _languageCode = new byte[1]; // 1

        public S16Command()
        {
            Initialized = false;            
            Command = "S16";       
            SpecifiesLength = false;                 
        }

        public bool Initialize(Languages language)
        {
            Initialized = false;

            try
            {
                // initialize data
                if (language == Languages.Spanish)
                {
                    // The S16 code for Spanish is 1, unlike C30, which sends '2' for Spanish and
                    // '1' for English.
                    SetLanguageCode(1);
                }
                else
                {
                    SetLanguageCode(0);
                }                               

                DataElements.Add(_languageCode);

                Initialized = true;
                return true;
            }
            catch
            {
                return false;
            }
        }
      
        private void SetLanguageCode(byte value)
        {
            // The invariant culture turns the byte into the single character "0" or "1".
            Utility.SetStringValue(value.ToString(CultureInfo.InvariantCulture), _languageCode);
        }     
    }
}
