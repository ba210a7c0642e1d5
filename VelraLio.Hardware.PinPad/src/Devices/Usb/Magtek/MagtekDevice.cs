/*
 * Drives a MagTek reader through the IPADLib IPAD object. Init finds the device path with
 * DeviceManager, and DeviceConnect creates the IPAD object and attaches the completion event
 * handlers. Each Prompt method cancels any pending operation, refuses to start if another prompt
 * is running, sets the status to BUSY and sends a request. It then polls WaitForEventToComplete
 * until a handler writes the device's result into the shared fields and replaces _ipadStatus.
 * After that, the method checks for timeouts and PC or device cancels before reading the results.
 * Reset clears the card fields and ends the device session. Init must succeed before any prompt
 * runs, because _pp stays null until then.
 */
using System;
using System.Drawing;
using System.Text;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.UI;

using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;

using IPADLib;

namespace VelraLio.Hardware.PinPad.Devices.Usb.Magtek
{
	#region Magtek Device class

	/// <summary>
	/// Summary description for MagtekDevice.
	/// </summary>
	internal abstract class MagtekDevice : UsbDevice
	{
		#region constructor /destructor

		/// <summary>
		/// The SensitiveString holders are created once here. Reset and the event handlers clear
		/// and refill them later instead of replacing them.
		/// </summary>
		protected MagtekDevice()
		{
			_pp = null;
			_dv = new DeviceManager();

			_swipedData = new SensitiveString();
			_ksn = new SensitiveString();
			_epb = new SensitiveString();

			_cardType = CardTypes.Undefined;

			DeviceInitialized = false;
		}

		/// <summary>
		/// Closes the device connection if one was made. DeviceConnect leaves _pp null when
		/// connecting fails, so in that case there is nothing to close.
		/// </summary>
		~MagtekDevice()
		{
			if (_pp != null)
			{
				_pp.Close();
			}
		}
		#endregion
		#region constants
		/// <summary>
		/// This value is cast to a byte for the request calls and passed as an int to Display.
		/// WaitForEventToComplete's limit of 600 polls at 100 ms each also comes to 60 seconds.
		/// </summary>
		private const int MagtekTimeoutSeconds = 60;
		private const Buzzer BuzzerPromptDebitPin = Buzzer.BuzzerHigh;
		private const Buzzer BuzzerDebitOrCredit = Buzzer.BuzzerHigh;
		private const Buzzer BuzzerCardSwipe = Buzzer.BuzzerLow;
		private const Buzzer BuzzerPromptSig = Buzzer.BuzzerLow;
		private const Buzzer BuzzerManualCardData = Buzzer.BuzzerLow;

		/// <summary>
		/// Together with a two-digit counter these form names such as Signature_00.bmp in the temp
		/// folder.
		/// </summary>
		private const string SignatureFileNamePrefix = "Signature_";
		private const string SignatureFileNameSuffix = ".bmp";
		#endregion
		#region variables
		private IPAD _pp;
		private readonly DeviceManager _dv;

		/// <summary>
		/// This field is the handshake between the prompt methods and the event handlers. It is
		/// BUSY while a request is outstanding, and each completion handler overwrites it with the
		/// device's OpStatus, which ends the wait loop.
		/// </summary>
		private IPADStatus _ipadStatus;
		/// <summary>
		/// PpGetMsrCompleteEvent fills this field, and both the swipe prompt and the manual-entry
		/// prompt parse it.
		/// </summary>
		private SensitiveString _swipedData;
		private SensitiveString _ksn;
		private SensitiveString _epb;
		private CardTypes _cardType;
		private string _sigFileFullName;
		#endregion

		#region Public interface

		/// <summary>
		/// Repeat calls after a successful Init return at once. DeviceConnect sets _pp to null if
		/// Connect or GetStatus throws, and Init then logs and returns Failure without marking
		/// the device initialized.
		/// </summary>
		public override ResponseCodes Init()
		{
			if (DeviceInitialized)
			{
				return ResponseCodes.Success;
			}

			// FindIPAD returning null means no reader was found. That case is reported as
			// NoDeviceConfigured, which is separate from a connect failure.
			string path = _dv.FindIPAD();
			if (path != null)
			{
				DeviceConnect(path);
				if (_pp == null)
				{
					Helper.Utility.Log.LogMessage("Can't connect to MagTek device");
					return ResponseCodes.Failure;
				}
				DeviceInitialized = true;
				// Reset clears any leftover card data, ends any session the device has open and
				// sets the status to SUCCESS, so the first prompt passes its BUSY check.
				Reset();
				return ResponseCodes.Success;
			}
			else
			{
				Helper.Utility.Log.LogMessage("Can't find MagTek device in MagTek Library constructor");
				return ResponseCodes.NoDeviceConfigured;
			}
		}

		public override ResponseCodes Close()
		{
			// Close leaves _pp set but clears DeviceInitialized. Because of that, the next Init
			// calls DeviceConnect again and builds a new IPAD object.
			if (_pp != null)
			{
				if (DeviceInitialized)
				{
					Reset();
				}
				_pp.Close();
				DeviceInitialized = false;
			}
			return ResponseCodes.Success;
		}

		public override ResponseCodes Reset()
		{
			try
			{
				// The sensitive fields are wiped before any device call. That way they are emptied
				// even if CancelOperation or EndSession throws, for example when _pp is still null
				// before Init.
				_swipedData.Clear();
				_ksn.Clear();
				_epb.Clear();
				_cardType = CardTypes.Undefined;
				_pp.CancelOperation();
				_pp.EndSession();
				// Putting the status back to SUCCESS is what lets the next prompt get past its
				// BUSY check.
				_ipadStatus = IPADStatus.SUCCESS;
				return ResponseCodes.Success;
			}
			catch (Exception e)
			{
				Helper.Utility.Log.LogException(e, false);
				return ResponseCodes.Failure;
			}
		}

		public override ResponseCodes PromptDebitPin(string title, SensitiveString cc, string amount, out string retPinBlock, out string retKey)
		{
			ResponseCodes rCode = ResponseCodes.Failure;
			retPinBlock = "";
			retKey = "";

			// Cancelling first clears any operation already running on the device. The BUSY check
			// then rejects this call while another prompt is still waiting for its event.
			_pp.CancelOperation();
			if (_ipadStatus == IPADStatus.BUSY)
			{
				return ResponseCodes.Failure;
			}
			_ipadStatus = IPADStatus.BUSY;

			try
			{
				_pp.RequestPIN((byte)MagtekTimeoutSeconds, PinMsg.DEBIT_PIN, 4, 8, BuzzerPromptDebitPin, 0);
			}
			catch (Exception e)
			{
				Helper.Utility.Log.LogException(e, false);
				Reset();
				return ResponseCodes.Failure;
			}

			// WaitForEventToComplete returns true only when the PC side has been silent for 600
			// polls. A timeout on the device side arrives instead as TIMEDOUT from the handler.
			// Both cases map to TimeOut.
			if (WaitForEventToComplete() || (_ipadStatus == IPADStatus.TIMEDOUT)) //wait for 60 seconds
			{
				Reset();
				return ResponseCodes.TimeOut;
			}
			SetClosing();
			// If the status form has gone away while the status UI is not suppressed, the prompt
			// treats it as a cancel from the PC.
			if ((DeviceInteractions.StatusForm == null) && !DeviceInteractions.SuppressStatusUi)
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}
			if ((PcCancelled()) || (_ipadStatus == IPADStatus.CANCELLED))
			{
				Reset();
				return ResponseCodes.Cancelled;
			}

			// Any other final status leaves rCode at Failure. The PIN block and KSN come from the
			// fields that PpGetPinCompleteEvent filled.
			if (_ipadStatus == IPADStatus.SUCCESS)
			{
				//Get pinblock and ksn
				retKey = _ksn.ToString();
				retPinBlock = _epb.ToString();
				_pp.Display(MagtekTimeoutSeconds, DisplayMsg.IDLE);
				rCode = ResponseCodes.Success;
			}
			return rCode;

		}

		public override ResponseCodes PromptDebitOrCredit(out CardTypes cardType)
		{
			ResponseCodes rCode = ResponseCodes.Failure;
			// Every non-success path returns Debit. On success the value comes from _cardType,
			// which may still be Undefined if the device reported a key other than credit or
			// debit.
			cardType = CardTypes.Debit;
			_pp.CancelOperation();

			//set device to busy
			if (_ipadStatus == IPADStatus.BUSY)
			{
				return ResponseCodes.Failure;
			}
			_ipadStatus = IPADStatus.BUSY;

			try
			{
				_pp.SelectCreditDebit((byte)MagtekTimeoutSeconds, BuzzerDebitOrCredit);
			}
			catch (Exception e)
			{
				Helper.Utility.Log.LogException(e, false);
				Reset();
				return ResponseCodes.Failure;
			}

			if (WaitForEventToComplete() || (_ipadStatus == IPADStatus.TIMEDOUT)) //wait for 60 seconds
			{
				Reset();
				return ResponseCodes.TimeOut;
			}
			SetClosing();
			if ((DeviceInteractions.StatusForm == null) && !DeviceInteractions.SuppressStatusUi)
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}
			if (PcCancelled())
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}
			if (_ipadStatus == IPADStatus.CANCELLED)
			{
				Reset();
				return ResponseCodes.Cancelled;
			}
			if (_ipadStatus == IPADStatus.SUCCESS)
			{
				cardType = _cardType;
				_pp.Display(MagtekTimeoutSeconds, DisplayMsg.IDLE);
				rCode = ResponseCodes.Success;
			}

			return rCode;
		}

		public override ResponseCodes PromptCardSwipe(SecureCardData cardData)
		{
			ResponseCodes rCode = ResponseCodes.Failure;
			// cardData is cleared first, so every failure path returns it empty.
			cardData.Clear();
			_pp.CancelOperation();
			if (_ipadStatus == IPADStatus.BUSY)
			{
				return ResponseCodes.Failure;
			}
			_ipadStatus = IPADStatus.BUSY;

			try
			{
				_pp.RequestCard((byte)MagtekTimeoutSeconds, CardMsg.CREDIT_DEBIT_MSR, BuzzerCardSwipe);
			}
			catch (Exception e)
			{
				Helper.Utility.Log.LogException(e, false);
				Reset();
				return ResponseCodes.Failure;
			}

			if (WaitForEventToComplete() || (_ipadStatus == IPADStatus.TIMEDOUT)) //wait for 60 seconds
			{
				Reset();
				return ResponseCodes.TimeOut;
			}
			SetClosing();
			if ((DeviceInteractions.StatusForm == null) && !DeviceInteractions.SuppressStatusUi)
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}

			if (PcCancelled())
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}

			if (_ipadStatus == IPADStatus.CANCELLED)
			{
				Reset();
				return ResponseCodes.Cancelled;
			}

			if (_ipadStatus == IPADStatus.SUCCESS)
			{
				// CardEntryMethod is set before the parse result is checked. If parsing fails, the
				// method returns Failure before the idle screen is shown.
				var parseResult = cardData.ParseTrackData(_swipedData, true);
				cardData.CardEntryMethod = CardEntryMethods.Swiped;
				if (parseResult != CardDataParseResult.Success)
				{
					return ResponseCodes.Failure;
				}
				_pp.Display(MagtekTimeoutSeconds, DisplayMsg.IDLE);
				rCode = ResponseCodes.Success;
			}
			return rCode;

		}

		public override ResponseCodes PromptSignature(string title, out string retFileName, bool displaySignature)
		{
			var rCode = ResponseCodes.Failure;
			retFileName = "";

			_pp.CancelOperation();
			if (_ipadStatus == IPADStatus.BUSY)
			{
				return ResponseCodes.Failure;
			}
			_ipadStatus = IPADStatus.BUSY;

			try
			{
				_pp.RequestSig((byte)MagtekTimeoutSeconds, BuzzerPromptSig);
			}
			catch (Exception e)
			{
				Helper.Utility.Log.LogException(e, false);
				Reset();
				return ResponseCodes.Failure;
			}

			if (WaitForEventToComplete() || (_ipadStatus == IPADStatus.TIMEDOUT)) //wait for 60 seconds
			{
				Reset();
				return ResponseCodes.TimeOut;
			}
			// The device is asked for a signature one more time when the handler reports an empty
			// buffer. A second empty result gives Failure.
			if (_ipadStatus == IPADStatus.NO_DATA)  // if no signature, ask again
			{
				try
				{
					_ipadStatus = IPADStatus.BUSY;
					_pp.RequestSig((byte)MagtekTimeoutSeconds, BuzzerPromptSig);
				}
				catch (Exception e)
				{
					Helper.Utility.Log.LogException(e, false);
					Reset();
					return ResponseCodes.Failure;
				}
				if (WaitForEventToComplete() || (_ipadStatus == IPADStatus.TIMEDOUT)) //wait for 60 seconds
				{
					Reset();
					return ResponseCodes.TimeOut;
				}
				if (_ipadStatus == IPADStatus.NO_DATA)  // if no signature, give up
				{
					return ResponseCodes.Failure;
				}
				
			}

			SetClosing();
			if ((DeviceInteractions.StatusForm == null) && !DeviceInteractions.SuppressStatusUi)
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}
			if (PcCancelled())
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}

			if (_ipadStatus == IPADStatus.CANCELLED)
			{
				Reset();
				return ResponseCodes.Cancelled;
			}

			if (_ipadStatus == IPADStatus.SUCCESS)
			{
				// The handler sets this field to null when all five attempts to save the file
				// failed.
				if (_sigFileFullName == null)
				{
					Reset();
					return ResponseCodes.Failure;
				}
				if (displaySignature && (DeviceInteractions.StatusForm != null))
				{
					DeviceInteractions.StatusForm.UpdatePcSignature(_sigFileFullName);
					// This loop polls every 100 ms for the operator's choice on the status form.
					// Retry clears the shown image and starts a new capture by calling this method
					// recursively, then returns that call's result. Accept falls through and
					// returns the saved file. Cancelled and Decline both return Cancelled.
					while (true)
					{
						System.Threading.Thread.Sleep(100);
						System.Windows.Forms.Application.DoEvents();
						var pcResponse = GetPcResponse();
						if (pcResponse == PcResponse.Retry)
						{
							try
							{
								DeviceInteractions.StatusForm.UpdatePcSignature(null);
								return PromptSignature(title, out retFileName, true);
							}
							catch (Exception)
							{
								return ResponseCodes.Failure;
							}
						}
						if (pcResponse == PcResponse.Cancelled)
						{
							return ResponseCodes.Cancelled;
						}
						if (pcResponse == PcResponse.Accept)
						{
							break;
						}
						if (pcResponse == PcResponse.Decline)
						{
							return ResponseCodes.Cancelled;
						}
					}
				}
				retFileName = _sigFileFullName;
				_pp.Display(MagtekTimeoutSeconds, DisplayMsg.IDLE);
				rCode = ResponseCodes.Success;
			}

			return rCode;

		}

		public override ResponseCodes PromptManualCardData(ManualCardEntryOptions promptOption, SecureCardData cardData)
		{
			ResponseCodes rCode = ResponseCodes.Failure;
			cardData.Clear();

			//set device to busy
			_pp.CancelOperation();
			if (_ipadStatus == IPADStatus.BUSY)
			{
				return ResponseCodes.Failure;
			}
			_ipadStatus = IPADStatus.BUSY;

			try
			{
				// The manual entry option's enum value is passed to the device as a byte.
				_pp.RequestManualCardData((byte)MagtekTimeoutSeconds, (byte)promptOption, BuzzerManualCardData);
			}
			catch (Exception e)
			{
				Helper.Utility.Log.LogException(e, false);
				Reset();
				return ResponseCodes.Failure;
			}

			if (WaitForEventToComplete() || (_ipadStatus == IPADStatus.TIMEDOUT)) //wait for 60 seconds
			{
				Reset();
				return ResponseCodes.TimeOut;
			}
			SetClosing();
			if ((DeviceInteractions.StatusForm == null) && !DeviceInteractions.SuppressStatusUi)
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}
			if (PcCancelled())
			{
				Reset();
				return ResponseCodes.PcCancelled;
			}

			if (_ipadStatus == IPADStatus.CANCELLED)
			{
				Reset();
				return ResponseCodes.Cancelled;
			}

			if (_ipadStatus == IPADStatus.SUCCESS)
			{
				// Only PpGetMsrCompleteEvent writes _swipedData, so this path parses whatever that
				// handler stored. The one difference from a swipe is the entry method that gets
				// recorded.
				var parseResult = cardData.ParseTrackData(_swipedData, true);
				cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
				if (parseResult != CardDataParseResult.Success)
				{
					return ResponseCodes.Failure;
				}
				_pp.Display(MagtekTimeoutSeconds, DisplayMsg.IDLE);
				rCode = ResponseCodes.Success;
			}

			return rCode;

		}


		#endregion

		#region utility internal methods

		private bool WaitForEventToComplete()
		{
			//loop until an event has been recorded or the unresponsive PC hasn't submitted a cancellation for an extended period
			var timeout = 0;
			// Each pass sleeps for 100 ms, so 600 passes come to about 60 seconds. The method
			// returns false when the status leaves BUSY, when there is no interaction model, or
			// when the PC cancels. Callers tell these cases apart by checking the status and
			// PcCancelled afterwards.
			while (_ipadStatus == IPADStatus.BUSY)
			{
				if (DeviceInteractions.InteractionModel == null)
				{
					//No model, cannot update Ui, cancel bail to cancel event
					return false;
				}
				if (PcCancelled())
				{
					//Pc signaled a cancel, bail
					return false;
				}

				//A minute passed with no PC response, there is possibly a problem
				//with app model passed in, die using timeout method
				if (++timeout > 600)
				{
					//We are 60 seconds in and no update from app
					return true;
				}

				//wait on event from device
				System.Threading.Thread.Sleep(100);
				// Pumping Windows messages keeps the status form responsive while this thread
				// waits.
				System.Windows.Forms.Application.DoEvents();
			}
			return false;
		}


		private void DeviceConnect(string path)
		{
			if (path == null)
			{
				return;
			}
			else
			{
				// The handlers are attached before Connect. If either Connect or GetStatus fails,
				// _pp is set back to null, and Init reports that as Failure.
				_pp = new IPAD();
				_pp.CardRequestCompleteEvent += PpGetMsrCompleteEvent;
				_pp.PINRequestCompleteEvent += PpGetPinCompleteEvent;
				_pp.GetKeyCompleteEvent += PpGetKeyCompleteEvent;
				_pp.SignatureCaptureCompleteEvent += PpSignatureCaptureCompleteEvent;

				try
				{
					_pp.Connect(path);
					_pp.GetStatus();
					_ipadStatus = IPADStatus.SUCCESS;
				}
				catch
				{
					_pp = null;
				}
			}
		}

		// This event handler is called when the RequestSig command is executed successfully.
		private void PpSignatureCaptureCompleteEvent(object sender, SignatureCaptureCompleteEventArgs e)
		{
			if (e.OpStatus == IPADStatus.SUCCESS)
			{
				// An empty buffer on SUCCESS is turned into NO_DATA. PromptSignature uses that
				// status to ask for the signature again.
				if (e.buffer.Length == 0)
				{
					// end of the signature data array reached, exit
					_ipadStatus = IPADStatus.NO_DATA;
					return;
				}

				byte[] buffer = e.buffer;
            	// Each coordinate is a single byte, so every point falls within 0 to 255 on both
            	// axes of this fixed 341 by 158 canvas.
            	var signatureBitmap = new Bitmap(341, 158, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);

				var signatureGraphics = Graphics.FromImage(signatureBitmap);
				signatureGraphics.Clear(Color.White);

				const float penWidth = 1;
				Pen blackPen = new Pen(Color.Black, penWidth);

				// The buffer is read as X,Y byte pairs, and a Y of 0xFF breaks the stroke. For
				// example, [10,20,30,40,0,255,50,60] draws only the line from (10,20) to (30,40):
				// no line is drawn into or out of (0,255).
				Point previousPoint = new Point((int)buffer[0],(int)buffer[1]);

				for (int i = 2; i < buffer.Length; i += 2)
				{
					var point = new Point((int)buffer[i], (int)buffer[i + 1]);
					if ((point.Y != 0xFF) && (previousPoint.Y != 0xFF))
					{
						// There is data to draw, do so.
						signatureGraphics.DrawLine(blackPen, previousPoint, point);
					}
					previousPoint = point;
				}

				
				blackPen.Dispose();
				signatureGraphics.DrawImage(signatureBitmap, 0, 0);
				signatureGraphics.Dispose();

				// The 16-bit drawing is converted to a 1 bpp indexed image before it is saved.
				var signatureOutBitmap = SignatureFormatConversion.ConvertImageTo1BppIndexed(signatureBitmap);

				try
				{
					// The file is first written as Signature_00.bmp in the temp folder. Each
					// failed save moves on to the next number, so after five failures the last
					// name tried is Signature_05.bmp, which was never written, so
					// _sigFileFullName is then cleared.
					var counter = 0;
					_sigFileFullName = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
						SignatureFileNamePrefix + counter.ToString("00") + SignatureFileNameSuffix);
					var saveSuccess = false;
					var retryCount = 0;
					while (!saveSuccess && (retryCount < 5))
					{
						try
						{
							if (System.IO.File.Exists(_sigFileFullName))
							{
								System.IO.File.Delete(_sigFileFullName);
							}
							signatureOutBitmap.Save(_sigFileFullName, System.Drawing.Imaging.ImageFormat.Bmp);
							signatureOutBitmap.Dispose();

							saveSuccess = true;
						}
						catch
						{
							System.Windows.Forms.Application.DoEvents();
							System.Threading.Thread.Sleep(100);
							System.Windows.Forms.Application.DoEvents();
							retryCount++;
							counter++;
							_sigFileFullName = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
								SignatureFileNamePrefix + counter.ToString("00") +
								SignatureFileNameSuffix);
						}
					}
					if (!saveSuccess)
					{
						_sigFileFullName = null;
					}

					
				}
				catch (Exception exc)
				{
					Helper.Utility.Log.LogException(exc, true);
				}
				finally
				{
					signatureBitmap.Dispose();
					signatureOutBitmap.Dispose();

					// The status is set in the finally block so the waiting prompt is released
					// even when saving throws.
					_ipadStatus = e.OpStatus;
				}
			}
			else
			{
				_ipadStatus = e.OpStatus;
			}
		}

		private void PpGetMsrCompleteEvent(object sender, CardRequestCompleteEventArgs e)
		{
			if (e.OpStatus == IPADStatus.SUCCESS)
			{
				_swipedData.Clear();
				_ksn.Assign(StringUtilities.GetHexString(e.card.KSN));
				var track1 = new SensitiveString();
				var track2 = new SensitiveString();
				var track3 = new SensitiveString();
				var enc = new ASCIIEncoding();
				track1.Assign(enc.GetString(e.card.Track1, 0, e.card.Track1.Length));
				track2.Assign(enc.GetString(e.card.Track2, 0, e.card.Track2.Length));
				track3.Assign(enc.GetString(e.card.Track3, 0, e.card.Track3.Length));

				var encTrack1 = new SensitiveString();
				var encTrack2 = new SensitiveString();
				var encTrack3 = new SensitiveString();
				encTrack1.Assign(StringUtilities.GetHexString(e.card.EncTrack1));
				encTrack2.Assign(StringUtilities.GetHexString(e.card.EncTrack2));
				encTrack3.Assign(StringUtilities.GetHexString(e.card.EncTrack3));
				_swipedData.Clear();
				// The result looks like "IPAD-HID|" followed by the KSN, "|", encrypted track 1,
				// "|", encrypted track 2, five pipes, and then track 1 and track 2 text joined
				// together. For example, with KSN K and encrypted tracks E1 and E2, the value
				// starts "IPAD-HID|K|E1|E2|||||".
				_swipedData.Append("IPAD-HID|");
				_swipedData.Append(_ksn);
				_swipedData.Append("|");
				_swipedData.Append(encTrack1);
				_swipedData.Append("|");
				_swipedData.Append(encTrack2);
				_swipedData.Append("|||||");
				_swipedData.Append(track1);
				_swipedData.Append(track2);

			}
			// The status is updated even on failure, which ends the wait loop. On failure,
			// _swipedData keeps whatever it held before.
			_ipadStatus = e.OpStatus;
		}

		private void PpGetPinCompleteEvent(object sender, PINRequestCompleteEventArgs e)
		{
			_ksn.Clear();
			_epb.Clear();
			if (e.OpStatus == IPADStatus.SUCCESS)
			{
				// Substring(4) drops the first four hex characters, which are the first two bytes
				// of the PIN KSN. The swipe handler, by contrast, keeps the full KSN.
				_ksn.Assign(StringUtilities.GetHexString(e.KSN).Substring(4));
				_epb.Assign(StringUtilities.GetHexString(e.EPB));
			}
			_ipadStatus = e.OpStatus;
		}

		private void PpGetKeyCompleteEvent(object sender, GetKeyCompleteEventArgs e)
		{
			// A failed status, or any key other than CREDIT or DEBIT, leaves _cardType as
			// Undefined.
			_cardType = CardTypes.Undefined;
			if (e.OpStatus == IPADStatus.SUCCESS)
			{
				switch (e.key)
				{
					case FunctionKey.CREDIT:
						_cardType = CardTypes.Credit;
						break;
					case FunctionKey.DEBIT:
						_cardType = CardTypes.Debit;
						break;
					default:
						_cardType = CardTypes.Undefined;
						break;
				}
			}
			_ipadStatus = e.OpStatus;
		}
		#endregion
	}
	#endregion
}
