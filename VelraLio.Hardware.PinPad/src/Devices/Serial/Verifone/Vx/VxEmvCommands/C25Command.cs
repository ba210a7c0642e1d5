/*
 * Builds the C25 command that hands an EMV issuer script to the pin pad. The constructor registers
 * five data elements in a fixed order, with the script body slot still null. Initialize fills the
 * fixed fields and extracts the script bytes through CleanIssuerScript. It then swaps a buffer of
 * the right size into that slot before marking the command initialized. Any rejected input or
 * thrown exception leaves Initialized false and returns false.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class C25Command : BaseCommand
    {
        private readonly byte[] _scriptId = new byte[2];
        private readonly byte[] _clearFlag = new byte[1];
        private readonly byte[] _numScripts = new byte[2];
        private readonly byte[] _scriptDataLength = new byte[3];
        private byte[] _scriptData;

        public C25Command()
        {
            Command = "C25";            
            DataElements.Add(_scriptId);
            DataElements.Add(_clearFlag);
            DataElements.Add(_numScripts);
            DataElements.Add(_scriptDataLength);
            // _scriptData is still null here, so this only reserves index 4 and makes the script
            // body follow the length field.
            DataElements.Add(_scriptData);

            Initialized = false;
        }

        public bool Initialize(byte scriptId, byte[] data)
        {
            try
            {
                if (data == null || data.Length == 0)
                {
                    return false;
                }

                Initialized = false;
                
                // The caller passes the script template's last digit: 1 for "71", 2 for "72".
                Utility.SetStringValue("7" + scriptId, _scriptId);
                Utility.SetStringValue("0", _clearFlag);
                Utility.SetStringValue("01", _numScripts);

                var cleanScript = CleanIssuerScript(data);
                if (cleanScript == null)
                {
                    return false;
                }

                // The length field counts bytes of the extracted script, not hex characters: a
                // 45-byte script gives "045" while the data field holds 90 characters.
                Utility.SetStringValue(cleanScript.Length.ToString().PadLeft(3, '0'), _scriptDataLength);
                // Both the field and the list slot must be replaced, because the list still holds
                // the earlier array (null on first use). The hex text needs two characters per
                // byte.
                _scriptData = DataElements[4] = new byte[cleanScript.Length*2];
                Utility.SetStringValue(Common.Utilities.Utilities.StringUtilities.GetHexString(cleanScript), _scriptData);
                
                Initialized = true;
                return true;
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex);

                return false;
            }
        }

        /// <summary>
        /// Returns the inner value of template tag 2 when the data parses against both template
        /// tags. When only a parse for tag 2 alone succeeds it returns the input unchanged, and
        /// when neither parse succeeds it returns null.
        /// </summary>
        private byte[] CleanIssuerScript(byte[] data)
        {          
            var tagList3 = new TagList();
            tagList3.Add(EmvTags.IssuerScriptTemplate1);
            tagList3.Add(EmvTags.IssuerScriptTemplate2);

            int rv;
            var dictionary = new Dictionary<EmvTags, byte[]>();
            if (!tagList3.ParseDataForValues(0, new SensitiveString(data), dictionary, out rv))
            {
                // try to parse as data element
                var tagList4 = new TagList();
                tagList4.Add(EmvTags.IssuerScriptTemplate2);
                dictionary = new Dictionary<EmvTags, byte[]>();

                if (!tagList4.ParseDataForValues(0, new SensitiveString(data), dictionary, out rv))
                {
                    return null;
                }

                return data;
            }
            
            return dictionary[EmvTags.IssuerScriptTemplate2];            
        }

        public void Set_ScriptId(byte value)
        {
            
        }

        public void Set_ClearFlag(byte value)
        { 
            
        }

        public void Set_ScriptData(byte[] value)
        {
          
        }

        
    }
}
