/*
 * Runs a serial pin-pad link that uses STX/ETX frames followed by an LRC byte, with reads polled
 * by a timer. PortReadData, driven by _rcvTimer, drains the available bytes and feeds each one to
 * ReceiveByte. ReceiveByte assembles frames under _readDataLockToken, checks the LRC, answers ACK
 * or NAK, queues good frames and signals _messageEventWaitHandle, and the WaitForMessage variants
 * then dequeue them. SendMessageToDevice appends an LRC, writes under _sendDataLockToken and
 * blocks until the receive path reports an ACK or NAK. Init opens the port through SetupPort, then
 * runs the derived TestConnection and an idle or reset step, closing the device if any of them
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Timers;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using ManualResetEvent = System.Threading.ManualResetEvent;
using Timer = System.Timers.Timer;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    internal abstract class EventSerialDevice : PinPadBaseClass
    {
        #region Internal Constants
        /// <summary>
        /// 120 * 1000 ms, that is two minutes.
        /// </summary>
        protected const int UserPromptWaitTime = 120 * 1000;
        /// <summary>
        /// Five seconds; SendMessageToDevice waits this long for an ACK or NAK.
        /// </summary>
        protected const int DeviceTimeout = 5 * 1000;
        #endregion

        #region Protocol Constants
        internal const char Nak = (char)0x15;
        internal const char Ack = (char)0x06;
        #endregion

        #region Private Constants
        private const char Stx = (char)0x02;
        private const char Etx = (char)0x03;
        #endregion

        #region protected Members
        protected string PortName;
        protected int Baud;
        protected Parity Parity;
        protected int DataBits;
        protected StopBits StopBits;
        protected ISerialPort ComPort;
        /// <summary>
        /// Set by SetupPort and cleared by ClosePort; SetupPort closes the port first when this is
        /// already set.
        /// </summary>
        protected bool _portOpened;
        #endregion

        #region Private Members
        /// <summary>
        /// Holds the characters between STX and ETX of the frame being received, without STX, ETX
        /// or the LRC; it is cleared on STX and after each LRC byte.
        /// </summary>
        private readonly SensitiveString _currentMessage;
        /// <summary>
        /// Complete frames that passed the LRC check, in arrival order; ReceiveByte adds to it and
        /// GetNextMessage removes from it, both under _readDataLockToken.
        /// </summary>
        private readonly Queue<SensitiveString> _messageQueue;
        /// <summary>
        /// Set when ETX arrives; the next byte is then taken as the LRC whatever its value, even
        /// 0x02 or 0x03.
        /// </summary>
        private bool _expectingLrc;
        #endregion

        #region Thread Sync Members
        private readonly object _readDataLockToken = new object();
        private readonly object _sendDataLockToken = new object();
        private readonly object _readTimerLockToken = new object();
        private readonly object _uiTimerLockToken = new object();
        /// <summary>
        /// Manual reset, so it stays set while queued frames remain; the wait methods reset it only
        /// once the queue is empty.
        /// </summary>
        private readonly EventWaitHandle _messageEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Auto reset, so each ACK or NAK releases one waiting sender.
        /// </summary>
        private readonly EventWaitHandle _ackNakEventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Whether the answer that released the sender was an ACK.
        /// </summary>
        private bool _frameAcked;
        /// <summary>
        /// Set by UserInterfaceGetMessage once PcCancelled or PcResponded reports true, waking
        /// WaitForDeviceMessageAndUiCancelation.
        /// </summary>
        private readonly EventWaitHandle _userInterfaceWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Ticks every millisecond; the Monitor.TryEnter in the handler makes an overlapping tick
        /// return at once instead of queueing behind the previous one.
        /// </summary>
        private readonly Timer _uiTimer = new Timer(1);
        protected readonly Timer _rcvTimer = new Timer(1);
        #endregion

        #region Fields

        /// <summary>
        /// When set, SetupPort blocks for CompPortOpenDelay milliseconds before refreshing and
        /// opening the port.
        /// </summary>
        protected bool CompPortOpenDelayNeeded;
        protected int CompPortOpenDelay;

        #endregion

        #region Constructors / Destructors
        internal EventSerialDevice(ISerialPort commPort)
        {
            ComPort = commPort;
            DeviceInitialized = false;
            OperationCancelled = false;
            _currentMessage = new SensitiveString();
            _messageQueue = new Queue<SensitiveString>();
            // The handlers are attached only once, here; the timers begin disabled and are enabled
            // by SetupPort.
            _uiTimer.Elapsed += UserInterfaceGetMessage;
            _rcvTimer.Elapsed += PortReadData;
        }

        ~EventSerialDevice()
        {
            _uiTimer.Dispose();
            _rcvTimer.Dispose();
        }
        #endregion


        #region protected event driven function
        /// <summary>
        /// Called from ReceiveByte while _readDataLockToken is held, after the frame is queued but
        /// before the message event is set; the returned value is ignored.
        /// </summary>
        protected virtual bool OnMessageReceived(SensitiveString message)
        {
            // intended to be overridden by derived class
            return false;
        }
        #endregion

        #region protected device functions
        /// <summary>
        /// Order matters: close any open port, wait if a delay is configured, let the derived class
        /// refresh the port, open it, then enable the receive timer and the UI timer. If Open
        /// throws, neither timer is enabled and false is returned.
        /// </summary>
        protected virtual bool SetupPort()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                if (_portOpened)
                {
                    ClosePort();
                }

                if (CompPortOpenDelayNeeded)
                {
                    SpinWait(CompPortOpenDelay);
                }

                RefreshSerialPort();

                Log.LogMessage("Com Port Opening");
                ComPort.Open();
                _rcvTimer.Enabled = true;
                _portOpened = true;
                _uiTimer.Enabled = true;

                return true;
            }
            catch (Exception e)
            {
                Log.LogMessage("Exception in SetupPort " + e.Message);
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The timers are disabled before Close so that PortReadData does not poll a port that is
        /// closing.
        /// </summary>
        internal virtual bool ClosePort()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                Log.LogStatus("Com Port Closing");
                _rcvTimer.Enabled = false;
                _uiTimer.Enabled = false;

                ComPort.Close();
                DeviceInitialized = false;
                _portOpened = false;
                return true;
            }
            catch (System.IO.IOException e)
            {
                // The error is recognised by searching the exception text for that frame; any
                // other IOException returns false and leaves the flags as they were.
                if (e.ToString().Contains("System.IO.Ports.SerialPort.Dispose(Boolean disposing)"))
                {
                    // System.IO.Ports.SerialStream.Dispose threw an ObjectDisposedException,
                    //  but for all intents and purposes the port is closed correctly.
                    Log.LogMessage("System.IO.Ports.SerialStream.Dispose Failure");
                    DeviceInitialized = false;
                    _portOpened = false;
                    return true;
                }
                Log.LogMessage("IOException in ClosePort " + e);
                return false;
            }
            catch (Exception e)
            {
                Log.LogMessage("Exception in ClosePort " + e.Message);
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region Event Timers
        /// <summary>
        /// Reads whatever BytesToRead reports in one call and passes the bytes to ReceiveByte one
        /// at a time. The state of the frame in progress lives in fields, so a frame may span
        /// several ticks.
        /// </summary>
        private void PortReadData(object sender, ElapsedEventArgs e)
        {
            if (Monitor.TryEnter(_readTimerLockToken))
            {
                try
                {
                    int bytesLeft = ComPort.BytesToRead;
                    if (bytesLeft == 0)
                    {
                        return;
                    }
                    Log.LogDebugDetail("<RCV> " + bytesLeft + " characters");

                    var buffer = new byte[bytesLeft];
                    ComPort.Read(buffer, 0, buffer.Length);

                    for (int i = 0; i < bytesLeft; i++)
                    {
                        ReceiveByte(buffer[i]);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // Both handles are set so that blocked waiters wake: a sender then sees
                    // _frameAcked false and reports failure, and a reader finds an empty queue and
                    // gets an empty message.
                    _ackNakEventWaitHandle.Set();
                    _messageEventWaitHandle.Set();
                    Log.LogException(ex);
                    return;
                }
                finally
                {
                    Monitor.Exit(_readTimerLockToken);
                }
            }
        }

        /// <summary>
        /// Once either host-side check returns true, this signals the UI handle and turns its own
        /// timer off; WaitForDeviceMessageAndUiCancelation turns it back on for each wait.
        /// </summary>
        private void UserInterfaceGetMessage(object sender, ElapsedEventArgs e)
        {
            if (Monitor.TryEnter(_uiTimerLockToken))
            {
                try
                {
                    if (PcCancelled() || PcResponded())
                    {
                        _userInterfaceWaitHandle.Set();
                        _uiTimer.Enabled = false;
                    }
                }
                catch (Exception ex)
                {
                    _userInterfaceWaitHandle.Set();
                    Log.LogException(ex);
                }
                finally
                {
                    Monitor.Exit(_uiTimerLockToken);
                }
            }
        }
        #endregion

        public override ResponseCodes Init()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Start and pause values below 5 are raised to 5, so a SlideShowStart of 2 becomes
                // an interval of 5 * 1000 = 5000 ms. Enabled = true followed by Stop leaves the
                // timer stopped, so only its interval and handler are set here.
                if (SupportsFeature(Features.AutomatedSlideShow) && MyDeviceSettings.SlideShowEnabled == 1 && !SlideShowLocked)
                {
                    if (MyDeviceSettings.SlideShowStart < 5)
                    {
                        MyDeviceSettings.SlideShowStart = 5;
                    }
                    if (MyDeviceSettings.SlideShowPause < 5)
                    {
                        MyDeviceSettings.SlideShowPause = 5;
                    }
                    SlideShowTimer.Interval = MyDeviceSettings.SlideShowStart * 1000;
                    SlideShowTimer.Elapsed -= OnAutomatedSlideShowTimeElapsed;
                    SlideShowTimer.Elapsed += OnAutomatedSlideShowTimeElapsed;
                    SlideShowTimer.Enabled = true;
                    SlideShowTimer.Stop();
                }

                // Slide show setup above runs even when the device is already initialised; the
                // Elapsed handler is removed before being added, so it stays attached once.
                if (DeviceInitialized)
                {
                    // An already initialised device skips port setup; only the slide-show step
                    // above runs again.
                    return ResponseCodes.Success;
                }
                if (SetupPort() == false)
                {
                    return ResponseCodes.DeviceInitError;
                }
                if (TestConnection() == false)
                {
                    // Close is called so the port opened by SetupPort is released before the error
                    // is returned.
                    Close();
                    return ResponseCodes.DeviceInitError;
                }

                // Unlike the check above, this one ignores SlideShowLocked. With slide shows
                // enabled the device is Reset; otherwise it is sent to the idle prompt without a
                // reset.
                if (SupportsFeature(Features.AutomatedSlideShow) && MyDeviceSettings.SlideShowEnabled == 1)
                {
                    if (Reset() != ResponseCodes.Success)
                    {
                        Close();
                        return ResponseCodes.DeviceInitError;
                    }
                }
                else
                {
                    if (SetToIdlePrompt(false) == false)
                    {
                        Close();
                        return ResponseCodes.DeviceInitError;
                    }
                }
                DeviceInitialized = true;
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.DeviceInitError;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Restarts the slide show, puts an initialised device back to idle, drains the traffic
        /// still arriving, discards every received frame and closes the port. The timers and
        /// DeviceInitialized are cleared even when no port is open.
        /// </summary>
        public override ResponseCodes Close()
        {
            // Reset the idle service calls
            if (SupportsFeature(Features.AutomatedSlideShow) && SlideShowTimer != null)
            {
                SlideShowTimer.Stop();
                SlideShowTimer.Elapsed -= OnAutomatedSlideShowTimeElapsed;
                StartSlideShow();
            }

            // If the port is open, ensure that no messages are
            //  still being processed.
            if (ComPort != null && ComPort.IsOpen)
            {
                if (DeviceInitialized)
                {
                    // Get the Device back to an idle state.
                    SetToIdlePrompt();
                }

                // Wait until the Device processing is finished.
                bool timedOut;
                // Each pass waits up to 100 ms without cancellation; the loop keeps consuming
                // frames as long as one arrives within 100 ms and stops at the first quiet 100 ms.
                do
                {
                    WaitForMessage(100, out timedOut, false);
                }
                while (timedOut == false);

                // Clear any data that was received.
                lock (_readDataLockToken)
                {
                    _currentMessage.Clear();
                    _messageQueue.Clear();
                }

                if (!ClosePort())
                {
                    return ResponseCodes.Failure;
                }
            }

            _rcvTimer.Enabled = false;
            _uiTimer.Enabled = false;
            DeviceInitialized = false;
            return ResponseCodes.Success;
        }

        internal abstract bool SetToIdlePrompt(bool needToReset = true);
        protected abstract bool TestConnection();
        protected abstract void RefreshSerialPort();

        #region Protocol related

        /// <summary>
        /// Example: bytes 02 'A' 'B' 'C' 03 L clear the buffer, append "ABC", set _expectingLrc,
        /// then compare L with the LRC of STX + "ABC" + ETX. A 0x06 or 0x15 byte is taken as ACK or
        /// NAK, even between STX and ETX, and is never appended.
        /// </summary>
        private void ReceiveByte(byte singleCharacter)
        {
            lock (_readDataLockToken)
            {
                if (_expectingLrc)
                {
                    if (ValidateLrc(singleCharacter))
                    {
                        // The clone is queued because _currentMessage is cleared and reused right
                        // after.
                        var message = (SensitiveString)_currentMessage.Clone();
                        // Only in secure debug mode is the whole frame logged; otherwise at most
                        // its first four characters are.
                        if (Mode.isDebugSecure)
                        {
                            Log.LogStatus("<RCV> <-  " + Stx + message + Etx + (char)singleCharacter);
                        }
                        else if (message.Length >= 4)
                        {
                            Log.LogStatus("<RCV> <-  " + message.Substring(0, 4));
                        }
                        else
                        {
                            Log.LogStatus("<RCV> <-  " + message);
                        }
                        // The ACK goes out before the frame is queued and handed to
                        // OnMessageReceived.
                        SendACK_NAK(Ack);
                        _messageQueue.Enqueue(message);
                        OnMessageReceived(message);

                        _messageEventWaitHandle.Set();
                        _currentMessage.Clear();
                    }
                    else
                    {
                        SendACK_NAK(Nak);

                        // The event is set even though nothing was queued, so a waiter wakes,
                        // finds the queue empty and gets an empty message from GetNextMessage.
                        _messageEventWaitHandle.Set();
                        _currentMessage.Clear();
                    }
                    _expectingLrc = false;
                }
                else
                {
                    switch ((char)singleCharacter)
                    {
                        case Stx:
                            _currentMessage.Clear();
                            break;
                        case Etx:
                            _expectingLrc = true;
                            break;
                        case Ack:
                            Log.LogStatus("<RCV> <-  ACK");
                            // Only ACK sets this flag; after a NAK it stays false, the value
                            // SendMessageToDevice gave it before writing.
                            _frameAcked = true;
                            _ackNakEventWaitHandle.Set();
                            break;
                        case Nak:
                            Log.LogStatus("<RCV> <-  NAK");
                            _ackNakEventWaitHandle.Set();
                            break;
                        default:
                            _currentMessage.Append((char)singleCharacter);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Any character other than ACK or NAK is ignored, with nothing written. Write errors are
        /// logged and not rethrown.
        /// </summary>
        internal void SendACK_NAK(char nakOrAck)
        {
            switch (nakOrAck)
            {
                case Nak:
                case Ack:
                    switch (nakOrAck)
                    {
                        case Ack:
                            Log.LogStatus("<SND>  -> ACK");
                            break;
                        case Nak:
                            Log.LogStatus("<SND>  -> NAK");
                            break;
                    }
                    try
                    {
                        lock (_sendDataLockToken)
                        {
                            ComPort.Write(nakOrAck.ToInternalString());
                        }
                    }
                    catch (Exception e)
                    {
                        Log.LogMessage("!! Port Write Exception: " + e.Message);
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds STX + the buffered text + ETX and compares ComputeLrc of that string with the
        /// received byte.
        /// </summary>
        private bool ValidateLrc(byte lrc)
        {
            var lrcString = new SensitiveString(Stx.ToInternalString());
            lrcString.Append(_currentMessage);
            lrcString.Append(Etx);
            return Utility.ComputeLrc(lrcString) == lrc;
        }

        /// <summary>
        /// On an empty queue this logs an error and returns a new empty SensitiveString instead of
        /// throwing.
        /// </summary>
        private SensitiveString GetNextMessage()
        {
            lock (_readDataLockToken)
            {
                if (_messageQueue.Count > 0)
                {
                    return _messageQueue.Dequeue();
                }
                Log.LogError("Event Serial Process Error: Out of Sequence");
            }
            return new SensitiveString();
        }
        #endregion

        #region Protected methods
        internal virtual bool SendMessageToDevice(string message)
        {
            return SendMessageToDevice(new SensitiveString(message));
        }
        /// <summary>
        /// The LRC is computed over the message exactly as given and appended to the caller's own
        /// SensitiveString. Each character is then narrowed to a byte by keeping its low 8 bits.
        /// </summary>
        internal virtual bool SendMessageToDevice(SensitiveString message)
        {
            message.Append(Utility.ComputeLrc(message));
            var byteMessage = new byte[message.Length];
            for (int i = 0; i < message.Length; i++)
            {
                byteMessage[i] = (byte)message[i];
            }

            try
            {
                lock (_sendDataLockToken)
                {
                    // Cleared under the send lock before the write, so only an ACK that arrives
                    // for this frame can make the result true.
                    _frameAcked = false;
                    ComPort.Write(byteMessage, 0, message.Length);

                    if (message.Length >= 3)
                    {
                        // First three characters are the command
                        if (Mode.isDebugSecure)
                        {
                            Log.LogStatus("<SND>  -> " + message);
                        }
                        else
                        {
                            // Characters 1 to 3 are logged, the three after the leading character.
                            Log.LogStatus("<SND>  -> " + message.Substring(1, 3));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogMessage("!! Port Write Exception: " + e.Message);
                return false;
            }

            // Returns true only when an ACK came within five seconds; a NAK, a read failure or no
            // answer is a failed delivery.
            var acked = _ackNakEventWaitHandle.WaitOne(DeviceTimeout) && _frameAcked;
            _ackNakEventWaitHandle.Reset();
            return acked;
        }

        /// <summary>
        /// The event is never set, so this always blocks the calling thread for the full number of
        /// milliseconds.
        /// </summary>
        internal virtual void SpinWait(int milliseconds)
        {
            var manualEvent = new ManualResetEvent(false);
            WaitHandle.WaitAny(new WaitHandle[] { manualEvent }, milliseconds);
        }

        /// <summary>
        /// Never returns null; a timeout or a UI signal yields an empty SensitiveString, and
        /// timeOutReached tells the two apart.
        /// </summary>
        internal virtual SensitiveString WaitForMessage(int timeout, out bool timeOutReached, bool supportCancelation = false)
        {
            var returnValue = supportCancelation ? WaitForDeviceMessageAndUiCancelation(timeout, out timeOutReached) : WaitForMessageOnly(timeout, out timeOutReached);
            if (returnValue == null)
            {
                returnValue = new SensitiveString();
            }

            return returnValue;
        }

        internal virtual SensitiveString WaitForDeviceMessageAndUiCancelation(int timeout, out bool timedOut)
        {
            _uiTimer.Enabled = true;
            SensitiveString returnValue;

            try
            {
                // WaitAny returns the lowest index when both are set, so a waiting device message
                // wins over a UI signal.
                switch (WaitHandle.WaitAny(new WaitHandle[] { _messageEventWaitHandle, _userInterfaceWaitHandle }, timeout))
                {
                    case 1: // UI event
                        timedOut = false;
                        _userInterfaceWaitHandle.Reset();
                        returnValue = new SensitiveString();
                        break;
                    case 0: // Command Response(s)
                        timedOut = false;
                        returnValue = GetNextMessage();
                        // The handle stays set while frames remain, so the next wait returns at
                        // once; it is reset only once the queue is empty.
                        if (_messageQueue.Count == 0)
                        {
                            _messageEventWaitHandle.Reset();
                        }
                        else
                        {
                            _messageEventWaitHandle.Set();
                        }
                        break;
                    default:
                        timedOut = true;
                        returnValue = new SensitiveString();
                        break;
                }
            }
            finally
            {
                // The UI timer runs only for the length of this wait.
                _uiTimer.Enabled = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Same dequeue and handle rules as the UI-aware wait, but only a device message or the
        /// timeout can end it.
        /// </summary>
        internal virtual SensitiveString WaitForMessageOnly(int timeout, out bool timedOut)
        {
            SensitiveString returnValue;

            if (_messageEventWaitHandle.WaitOne(timeout))
            {
                timedOut = false;
                returnValue = GetNextMessage();
                if (_messageQueue.Count == 0)
                {
                    _messageEventWaitHandle.Reset();
                }
                else
                {
                    _messageEventWaitHandle.Set();
                }
            }
            else
            {
                timedOut = true;
                returnValue = new SensitiveString();
            }

            return returnValue;
        }
        #endregion
    }
}
