/*
 * Log writer for the PIN pad device that drops debug levels and prefixes each line with the
 * current thread id.
 */
using System.Globalization;
using Common.Utilities.Logging;
using Common.Utilities.Utilities;

namespace VelraLio.Hardware.PinPad.Helper
{
	class PinPadDeviceLogger : GenericLogger
	{
		public void Open()
		{
			// Opens the daily-wrapped log for this app under the fixed name that Log checks before
			// each write.
			Open(AppUtilities.GetAppName(SupportedApps.PinPadDevice), "PinPadDevice2", LogWrapFrequency.Daily);
            CurrentLevel = LoggingLevel.DebugDetail;
		}

		/// <summary>
		/// Debug levels return true as if written. Other messages reopen the log when its file is
		/// missing. For thread 7 the line becomes " 7 :: message".
		/// </summary>
		protected override bool Log(string message, LoggingLevel messageLevel)
		{
			//Don't log any debugging information
			if (messageLevel == LoggingLevel.DebugDetail || messageLevel == LoggingLevel.Debug)
			{
				return true;
			}

			if (message == null)
			{
				message = string.Empty;
			}

			// Checks the same app name, log name and wrap frequency that Open uses, so a missing
			// file is created again before writing.
			if (!LogFileExists(AppUtilities.GetAppName(SupportedApps.PinPadDevice), "PinPadDevice2", LogWrapFrequency.Daily))
			{
				Open();
			}

			return base.Log(CurrentThreadId.ToString(CultureInfo.InvariantCulture).PadLeft(2) + " :: " + message, messageLevel);
		}
	}
}
