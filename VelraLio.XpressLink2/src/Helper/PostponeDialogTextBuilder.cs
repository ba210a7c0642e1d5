/*
 * Produces the title and prompt text for a dialog that offers to postpone a pin pad update. The
 * constructor reads the model's update type once and picks a title plus three text fragments.
 * HeaderText and SubHeaderText splice those fragments into fixed sentences on every read.
 */
using System;
using Common.Data.Utilities;
using VelraLio.XpressLink2.Models;
using DeviceUpdateRequest = Common.Data.Utilities.DeviceUpdateRequest;

namespace VelraLio.XpressLink2.Helper
{
    internal class PostponeDialogTextBuilder
    {
        private readonly string _subtext1 = string.Empty;
        private readonly string _subtext2 = string.Empty;
        private readonly string _subtext3 = string.Empty;
        private readonly string _title = string.Empty;
        /// <summary>
        /// Only the CA key file case sets this flag, which inserts " EMV" before "PIN Pad device"
        /// in the header.
        /// </summary>
        private readonly bool _showEmv;

        public string Title 
        {
            get { return _title; }
        }
        public string HeaderText
        {
            get
            {
                var emvBit = string.Empty;
                if (_showEmv)
                {
                    emvBit = " EMV";
                }
                // For DeviceFirmware this reads "New device firmware must be loaded into the PIN
                // Pad device.  The load process will take several minutes to complete.  The device
                // update may be manually loaded…". emvBit carries its own leading space, so the
                // sentence reads correctly with or without it.
                return $"{_subtext1} must be loaded into the{emvBit} PIN Pad device.  The load process will take {_subtext2} to complete.  The {_subtext3} may be manually loaded from the Device Configure/Setup screen.";
            }
        }
        public string SubHeaderText
        {
            get { return $"Choose an option for loading the {_subtext3}:"; }
        }


        public PostponeDialogTextBuilder(PostponeUpdatePromptModel model)
        {
            switch (model.UpdateType)
            {
                case DeviceUpdateRequest.UpdateType.NoUpdateAvailable:
                    // Leaves every fragment empty, so the title is empty and the texts contain
                    // gaps where the fragments would go.
                    break;
                case DeviceUpdateRequest.UpdateType.CaKeyFile:
                    _title = "CA Key File Upload";
                    _showEmv = true;
                    _subtext1 = "A new EMV security file";
                    _subtext2 = "1 to 2 minutes";
                    _subtext3 = "security file";
                    break;
                case DeviceUpdateRequest.UpdateType.DeviceForms:
                    _title = "Device Forms Update";
                    _subtext1 = "New device forms";
                    _subtext2 = "1 to 2 minutes";
                    _subtext3 = "device forms";
                    break;
                case DeviceUpdateRequest.UpdateType.DeviceFirmware:
                    _title = "Device Firmware Update";
                    _subtext1 = "New device firmware";
                    _subtext2 = "several minutes";
                    _subtext3 = "device update";
                    break;
                default:
                    // Any update type not listed above makes the constructor throw instead of
                    // producing dialog text.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
