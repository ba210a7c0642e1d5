/*
 * Runs device transactions for the service and shapes their results. Initialize tags the request
 * with the host's version and OS, logs it, starts a session through the session manager, blocks
 * until that session exits, reads and removes its result, and returns the XML either as an
 * XElement or converted to JSON. A call that finds the lock taken gets an immediate RESULT 4 busy
 * response. Apart from a null request, every response is then logged and checked by
 * ValidateResponse, which can swap it for a generic RESULT 4 error. Update and Status forward to
 * the session manager.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using NORNEZA.Services.Helper;
using NORNEZA.Services.Interfaces;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.TransactionSessions;
using System.Json;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using Newtonsoft.Json;


namespace NORNEZA.Services.Implementations
{
	internal class RcmCoreProcessor : IRcmCoreProcessor
	{
		readonly ITransactionSessionManager _sessionManager;
		readonly IJsonUtilities _jsonUtilities;
		/// <summary>
		/// Taken with TryEnter, so an Initialize that overlaps another fails at once rather than
		/// queuing behind it.
		/// </summary>
		readonly object _initializeLock = new object();
		/// <summary>
		/// These flags are per-thread fields that are reset on every Initialize call, and
		/// ValidateResponse reads them afterwards.
		/// </summary>
		[ThreadStatic]
		static bool isException;
		[ThreadStatic]
		static bool isAnotherTransactionRunning;

		public RcmCoreProcessor(ITransactionSessionManager sessionManager, IJsonUtilities jsonUtilities)
		{
			_jsonUtilities = jsonUtilities;
			_sessionManager = sessionManager;
		}

		public TransactionResponse Initialize(string xl2Parameters, RcmReturnType returnType = RcmReturnType.Json)
		{
			// Stays as this text if the session fails before producing output, and then shows up
			// in the error response.
			string result = "Unexpected error occured. Please try again.";
			PerformanceLogger.Logger.LogTimeStamp(TimingTags.RcmTransactionStart);
			PerformanceLogger.Logger.LogApplicationStart("RCM");

			//Get RCM Info
			var path = Assembly.GetExecutingAssembly().Location;
			string fileVersion = string.Empty;
			isException = false;
			isAnotherTransactionRunning = false;

			if (!string.IsNullOrEmpty(path))
			{
				fileVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
			}

			// With no file version the request is neither tagged nor logged and goes on unchanged.
			if (!string.IsNullOrEmpty(fileVersion))
			{
				PerformanceLogger.Logger.LogMessage("ApplicationName - RCM Version No :  " + fileVersion + " Installed on " + Environment.OSVersion);
				if (xl2Parameters != null)
				{
					var xmlUtilities = new Common.Utilities.Utilities.XmlUtilities();
					XDocument xDoc = null;
					// An XML request whose root is XLINKEMVREQUEST or REQUEST, in any case, gets
					// an INTEGRATIONAPPLICATION child; anything else is treated as switch text and
					// gets a quoted /INTEGRATIONAPPLICATION:... switch appended.
					if (xmlUtilities.StringIsXml(xl2Parameters, ref xDoc) && (xDoc.Root.Name.ToString().ToUpper() == "XLINKEMVREQUEST" || xDoc.Root.Name.ToString().ToUpper() == "REQUEST"))
					{
						var xmlTag = new XElement("INTEGRATIONAPPLICATION",
												  "HostApplicationType RCM, Version No: " + fileVersion + " Installed On " + Environment.OSVersion);
						xDoc.Root.Add(xmlTag);
						xl2Parameters = xDoc.ToString();
					}
					else
					{
						xl2Parameters = xl2Parameters + " \"/INTEGRATIONAPPLICATION:HostApplicationType RCM,  Version No: " + fileVersion + " Installed On " + Environment.OSVersion + "\"";
					}
					// Written through RcmLogger, which masks the listed fields unless debug mode
					// is on.
					EventLogger.Log.LogMessage("RCM Request: " + xl2Parameters);
				}
			}
			var transactionResponse = new TransactionResponse();
			if (Monitor.TryEnter(_initializeLock))
			{
				try
				{
					// The return inside try still runs finally and frees the lock, but skips the
					// logging and validation at the end, so the caller gets null.
					if (xl2Parameters == null)
					{
						return null;
					}

					// Wait, read, then remove: GetSessionResult only searches active sessions, so
					// reading after RemoveSession would give an empty string.
					ITransactionSessionStatus sessionStatus = _sessionManager.StartNewSession(xl2Parameters);
					_sessionManager.WaitForSessionExit(sessionStatus.SessionId);
					result = _sessionManager.GetSessionResult(sessionStatus.SessionId);
					_sessionManager.RemoveSession(sessionStatus.SessionId);

					transactionResponse.IsSuccessful = true;
					transactionResponse.Description = "OK";
					if (returnType == RcmReturnType.Xml)
					{
						// An empty or non-XML result throws here and is turned into an error
						// response by the catch below.
						transactionResponse.XmlRcmResponse = XElement.Parse(result.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""), LoadOptions.PreserveWhitespace);
						transactionResponse.RcmResponse = String.Empty;
					}
					else
					{
						XmlDocument xmlDocument = new XmlDocument();
						xmlDocument.LoadXml(result.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""));
						// Example: <RESPONSE><RESULT>0</RESULT></RESPONSE> becomes
						// {"RESPONSE":{"RESULT":"0"}}.
						string jsonText = JsonConvert.SerializeXmlNode(xmlDocument);
						transactionResponse.RcmResponse = jsonText;
					}
				}
				catch (Exception ex)
				{
					transactionResponse.IsSuccessful = false;
					transactionResponse.Description = "ERROR";
					// This flag makes ValidateResponse replace the detailed text built below with
					// the generic error, so the exception details reach only the response log.
					isException = true;
					if (returnType == RcmReturnType.Xml)
					{
						// Markup characters in the result or the request are escaped as element text.
						transactionResponse.XmlRcmResponse = new XElement("Response", new XElement("Result", " " + result), new XElement("Request", xl2Parameters + " " + ex.Message + " " + ex.StackTrace));
					}
					else
					{
						transactionResponse.RcmResponse = "Result: " + result + " Request: " + xl2Parameters + " " + ex.Message + " " + ex.StackTrace;
					}
				}
				finally
				{
					Monitor.Exit(_initializeLock);
				}
			}
			else
			{
				transactionResponse.IsSuccessful = false;
				transactionResponse.Description = "ERROR";
				// Tells ValidateResponse to leave this busy response as it is.
				isAnotherTransactionRunning = true;
                if (returnType == RcmReturnType.Xml)
				{
					transactionResponse.XmlRcmResponse = XElement.Parse("<Response><RESULT>" + 4 + "</RESULT><RESULTMSG>Another transaction is already in process</RESULTMSG></Response>");
				}
				else
				{
					string result1 = "<Response><RESULT>" + 4 + "</RESULT><RESULTMSG>Another transaction is already in process</RESULTMSG></Response>";
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(result1);
					string jsonText = JsonConvert.SerializeXmlNode(xmlDocument);
					transactionResponse.RcmResponse = jsonText;
				}
			}
			PerformanceLogger.Logger.LogApplicationComplete("RCM");
			PerformanceLogger.Logger.LogTimeStamp(TimingTags.RcmTransactionComplete);
			// Logged before validation, so the log shows the response as built here even when it
			// is then replaced.
			LogRCMResponse(transactionResponse, returnType);
			ValidateResponse(transactionResponse, returnType);
			return transactionResponse;
		}

		/// <summary>
		/// Unknown ids get a placeholder NotFound status instead of null; the cast expects the
		/// manager to hand back TransactionSessionStatus objects.
		/// </summary>
		public TransactionSessionStatus Status(string sessionId)
		{
			var result = _sessionManager.GetSessionStatus(sessionId);
			if (result == null)
			{
				result = new TransactionSessionStatus
				{
					SessionId = "Session-Not-Found",
					SessionState = TransactionSessionStates.NotFound,
					SessionCancelationState = TransactionSessionCancelationStates.None
				};
			}
			return (TransactionSessionStatus)result;
		}

		public TransactionResponse Update(string updateParameters)
		{
			var result = new TransactionResponse();
			EventLogger.Log.LogMessage("RCM Request: " + updateParameters);
			ITransactionSessionStatus sessionStatus;
			// False when the update text can't be parsed, no active session matches, or a cancel
			// arrives after the session completed.
			result.IsSuccessful = _sessionManager.RequestSessionUpdate(updateParameters, out sessionStatus);
			result.Description = result.IsSuccessful ? "OK" : "ERROR";
			result.RcmResponse = result.IsSuccessful ? _jsonUtilities.ObjectToJson(sessionStatus) : "Error Applying Request";
			EventLogger.Log.LogMessage("RCM Response Received: " + result.RcmResponse);
			return result;
		}

		/// <summary>
		/// Xml mode serializes the whole TransactionResponse with XmlSerializer and drops the
		/// UTF-16 declaration; JSON mode uses the injected JSON helper.
		/// </summary>
		public void LogRCMResponse(TransactionResponse transactionResponse, RcmReturnType returnType)
		{
			string logResponse = "";
			if (returnType == RcmReturnType.Xml)
			{
				// Get the Type of the object  
				Type objectType = transactionResponse.GetType();

				// Create an instance of the XmlSerializer for that type.  
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(objectType);

				// Serialize the object to an XML string  
				using (var stringWriter = new System.IO.StringWriter())
				using (var xmlTextWriter = XmlWriter.Create(stringWriter))
				{
					serializer.Serialize(xmlTextWriter, transactionResponse);
					logResponse = stringWriter.ToString();
					logResponse = logResponse.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
				}
			}
			else
			{
				logResponse = _jsonUtilities.ObjectToJson(transactionResponse);
			}
			EventLogger.Log.LogMessage("RCM Response Received: " + logResponse);
		}

		public void ValidateResponse(TransactionResponse transactionResponse, RcmReturnType returnType)
		{
			var reg = new Regex(@"([^\)]*\)) in (.*):line (\d)*$");
			// Empty output in both forms is treated the same as a caught exception.
			if (isException || (String.IsNullOrWhiteSpace(transactionResponse.RcmResponse) && transactionResponse.XmlRcmResponse == null))
			{
				UpdateErrorResponse(transactionResponse, returnType);
			} else if (!isAnotherTransactionRunning) {
				if (returnType == RcmReturnType.Xml)
				{
					var res = transactionResponse.XmlRcmResponse.ToString();
					if (reg.IsMatch(res))
					{
						UpdateErrorResponse(transactionResponse, returnType);
					}
					try
					{
						var xDoc = new XmlDocument();
						xDoc.LoadXml(transactionResponse.XmlRcmResponse.ToString());
						var nodes = xDoc.SelectNodes("//*");
						// Counts every element, so a document that is only a root, such as
						// <RESPONSE/>, is replaced.
						if (nodes.Count < 2) {
							UpdateErrorResponse(transactionResponse, returnType);
						}

					} catch {
						UpdateErrorResponse(transactionResponse, returnType);
					}
				}
				else
				{
					try
					{
						// JSON mode only checks that RcmResponse parses as JSON.
						JsonValue.Parse(transactionResponse.RcmResponse);
					}
					catch
					{
						UpdateErrorResponse(transactionResponse, returnType);
					}
				}
			}

		}
		/// <summary>
		/// Builds the generic RESULT 4 error in the requested form; as JSON it is
		/// {"RESPONSE":{"RESULT":"4","RESULTMSG":"..."}}. Calling it twice gives the same result.
		/// </summary>
		public void UpdateErrorResponse(TransactionResponse transactionResponse, RcmReturnType returnType)
		{
			string errorResponse = "<RESPONSE><RESULT>" + 4 + "</RESULT><RESULTMSG>Unexpected error occured. Please try again.</RESULTMSG></RESPONSE>";
			if (returnType == RcmReturnType.Xml)
			{
				transactionResponse.XmlRcmResponse = XElement.Parse(errorResponse);
			}
			else
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(errorResponse);
				string jsonText = JsonConvert.SerializeXmlNode(xmlDocument);
				transactionResponse.RcmResponse = jsonText;
			}

		}
	}
}
