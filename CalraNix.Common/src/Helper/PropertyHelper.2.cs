/*
 * Supplies the endpoints, credentials, WCF binding and schedule used for phoning home and for the
 * logger API. Most getters read an override from CalraNixSettings only when Mode.isDebugSecure is
 * set and fall back to a built-in value when that setting is blank. Outside that mode they return
 * the built-in value without reading settings. LoggerApiKey picks one of four keys, set in the
 * static constructor, from the scope embedded in an endpoint. GetNextInterval computes when the
 * next call should happen.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Common.Utilities;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using CalraNix.Common.Utilities;
using CalraNix.Common.Implementations.Settings;

namespace CalraNix.Common.Helper {
	internal static class PropertyHelper {

		#region Constructors

		/// <summary>
		/// Runs once before first use, so the logger and keys are fixed for the process lifetime.
		/// </summary>
		static PropertyHelper() {
			Logger = Container.Get<ILogger>("5");

			DevApiKey = "<DEV_API_KEY>";
			QaApiKey = "<QA_API_KEY>";
			StageApiKey = "<STAGE_API_KEY>";
			ProdApiKey = "<PROD_API_KEY>";
		}

		#endregion

		#region Properties

		private static ILogger Logger { get; set; }

		private static string DevApiKey { get; set; }

		private static string QaApiKey { get; set; }

		private static string StageApiKey { get; set; }

		private static string ProdApiKey { get; set; }

		#endregion

		#region Functions

		internal static string PhoneHomeUrl() {
			string returnValue;
			if (Mode.isDebugSecure) {
				// The debug-mode override is used only when it is non-blank; an empty or
				// whitespace value falls through to the default, with a message-level log.
				returnValue = CalraNixSettings.Settings.Read("phoneHomeUrl");
				if (!string.IsNullOrWhiteSpace(returnValue)) {
					Logger.Log("Configuration 'phoneHomeUrl' setting: " + returnValue, LoggingLevel.Message);
					return returnValue;
				}

				Logger.Log("The 'phoneHomeUrl' setting is not configured. The default value of " + "https://logger.updater-demo.example" + " is being used.", LoggingLevel.Message);
				returnValue = "https://logger.updater-demo.example";
			} else {
				returnValue = "https://logger.updater-demo.example";
			}

			// Only the default paths reach this debug-level log; a configured override returns
			// early after its own message-level log.
			Logger.Log("Reading 'phoneHomeUrl' setting: " + returnValue, LoggingLevel.Debug);
			return returnValue;
		}

		internal static string LoggerApiUrl() {
			string returnValue;
			if (Mode.isDebugSecure) {
				returnValue = CalraNixSettings.Settings.Read("loggerApiUrl");
				if (!string.IsNullOrWhiteSpace(returnValue)) {
					Logger.Log("Configuration 'loggerApiUrl' setting: " + returnValue, LoggingLevel.Message);
					return returnValue;
				}

				Logger.Log("The 'loggerApiUrl' setting is not configured. The default value of " + "https://api.updater-demo.example/logger-v3" + " is being used.", LoggingLevel.Message);
				returnValue = "https://api.updater-demo.example/logger-v3";
			} else {
				returnValue = "https://api.updater-demo.example/logger-v3";
			}

			Logger.Log("Reading 'loggerApiUrl' setting: " + returnValue, LoggingLevel.Debug);
			return returnValue;
		}

		internal static string LoggerApiKey(string endpoint) {
			// Greedy matching captures the text after the last hyphen that is still followed by a
			// dot, up to the last dot: "svc-stage.host" gives "stage". With no match,
			// Groups[1].Value is empty and every check below falls through to the production key.
			string scope = Regex.Match(endpoint, "^(?:.*)(?:-)(.*)\\.(?:.*)$").Groups[1].Value;
			if (scope == "dev") {
				return DevApiKey;
			}

			if (scope == "qa") {
				return QaApiKey;
			}

			if (scope == "stage") {
				return StageApiKey;
			}

			// The comparisons are case-sensitive, so "QA" or any unrecognized scope also selects
			// this key.
			return ProdApiKey;
		}

		internal static string PhoneHomeServiceAddress() {
			if (!Mode.isDebugSecure) {
				return "logger.updater-demo.example:9090";
			}

			string returnValue = CalraNixSettings.Settings.Read("phoneHomeServiceAddress");
			if (!string.IsNullOrWhiteSpace(returnValue)) {
				return returnValue;
			}

			return "logger.updater-demo.example:9090";
		}

		internal static string PhoneHomeFileLocation() {
			if (!Mode.isDebugSecure) {
				return "/";
			}

			string returnValue = CalraNixSettings.Settings.Read("phoneHomeFileLocation");
			if (!string.IsNullOrWhiteSpace(returnValue)) {
				return returnValue;
			}

			return "/";
		}

		internal static string PhoneHomeServiceFileLocation() {
			if (!Mode.isDebugSecure) {
				return "/log";
			}

			string returnValue = CalraNixSettings.Settings.Read("phoneHomeServiceFileLocation");
			if (!string.IsNullOrWhiteSpace(returnValue)) {
				return returnValue;
			}

			return "/log";
		}

		internal static string PhoneHomeServiceFileUsername() {
			if (!Mode.isDebugSecure) {
				return "anonymous";
			}

			string returnValue = CalraNixSettings.Settings.Read("phoneHomeServiceFileUsername");
			if (!string.IsNullOrWhiteSpace(returnValue)) {
				return returnValue;
			}

			// In debug mode an unset value yields an empty string, not the value returned outside
			// debug mode.
			return "";
		}

		internal static string PhoneHomeServiceFilePassword() {
			if (!Mode.isDebugSecure) {
				return "password";
			}

			string returnValue = CalraNixSettings.Settings.Read("phoneHomeServiceFilePassword");
			if (!string.IsNullOrWhiteSpace(returnValue)) {
				return returnValue;
			}

			return "";
		}

		internal static System.ServiceModel.Channels.Binding PhoneHomeServiceBinding() {
			if (PhoneHomeServiceAddress().Contains("s")) {
				return new BasicHttpsBinding();
			}

			return new BasicHttpBinding();
		}

		internal static DateTime GetNextInterval() {
			DateTime fromDateTime = new DateTime();
			DateTime toDateTime = new DateTime();
			int minuteOffset = 0;

			// The date text is built and parsed back with the current culture. At or before 08:55
			// the window is today's 08:05 to 08:55, otherwise tomorrow's.
			if (DateTime.Now <= Convert.ToDateTime(DateTime.Now.ToShortDateString() + " 08:55:00")) {
				fromDateTime = Convert.ToDateTime(DateTime.Now.ToShortDateString() + " 08:05:00");
				toDateTime = Convert.ToDateTime(DateTime.Now.ToShortDateString() + " 08:55:00");
			} else {
				fromDateTime = Convert.ToDateTime(DateTime.Now.AddDays(1).ToShortDateString() + " 08:05:00");
				toDateTime = Convert.ToDateTime(DateTime.Now.AddDays(1).ToShortDateString() + " 08:55:00");
			}

			if (!Mode.isDebugSecure) {
				double Delay = (toDateTime - fromDateTime).TotalMinutes;
				// Next(0, 50) returns 0 to 49, so the result falls between 08:05 and 08:54 of the
				// chosen day, spreading calls across the window.
				minuteOffset = new Random().Next(0, (int)Delay);
			} else {
				// In debug mode the setting is a delay from now in minutes. A missing or
				// non-numeric value defaults to one minute, and the window computed above is
				// replaced by the current time.
				if (!int.TryParse(CalraNixSettings.Settings.Read("phoneHomePeriodInMinutes"), out minuteOffset)) {
					minuteOffset = 1;
				}

				fromDateTime = DateTime.Now;
			}

			Logger.Log("Next phone home interval: " + fromDateTime.AddMinutes((double)(minuteOffset)), LoggingLevel.Debug);
			return fromDateTime.AddMinutes((double)(minuteOffset));
		}

		#endregion

	}
}
