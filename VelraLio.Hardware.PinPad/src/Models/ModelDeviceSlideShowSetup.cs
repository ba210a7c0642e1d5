/*
 * Holds slide show settings and editor state: the image list, timing values, file naming and
 * filter details, and flags that track file changes, user interaction and a running test.
 */
using System.Collections.Generic;

namespace VelraLio.Hardware.PinPad.Models
{
    internal class ModelDeviceSlideShowSetup
    {
        // Constructor
        internal ModelDeviceSlideShowSetup()
        {
            // ImageList starts empty rather than null, and start and pause both default to 5.
            // SlideShowEnabled starts false and MaxNumberOfSlides starts at 0.
            ImageList = new List<string>();
            SlideShowStart = 5;
            SlideShowPause = 5;
        }

        // Properties
        internal bool SlideShowEnabled { get; set; }
        internal int SlideShowPause { get; set; }
        internal int SlideShowStart { get; set; }
        internal bool DeviceSettingsLoaded { get; set; }
        internal List<string> ImageList { get; set; }
        internal string SlideFolder { get; set; }
        internal string FilePrefix { get; set; }
        internal string FileFormatExtension { get; set; }
        internal string FileFormatFilter { get; set; }
        internal int MaxNumberOfSlides { get; set; }
        internal bool FilesChanged { get; set; }
        internal bool TestSlideShowRunning { get; set; }
        internal bool SlideShowInitalState { get; set; }
        internal bool IsUserInteracted { get; set; }
        internal bool SlideShowEnableStatusBeforeTest { get; set; }
    }
}
