/*
 * Drives a PIN pad over a serial port. It opens the port with settings a subclass supplies, adds
 * an LRC to each outgoing message, and resends a message until the device ACKs it or four attempts
 * have been made. Incoming bytes arrive through the SerialPort DataReceived event, which holds a
 * lock and passes them one at a time to ReceiveByte. ReceiveByte separates the ENQ, ACK, NAK and
 * EOT control bytes from packet bytes. The nested RcvData buffer collects STX…ETX+LRC packets,
 * including length-prefixed binary payloads, queues finished packets and flags whether to reply
 * ACK or NAK. Senders and waiters poll those flags on the calling thread between short sleeps, so
 * Init must open the port before any send, and Close releases it.
 */
using Common.Utilities;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Timers;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    internal abstract class SerialDevice : PinPadBaseClass
    {
        /// <summary>
        /// Port parameters are filled in by the subclass's GetPortSettings, which SetupPort calls
        /// before it builds the SerialPort, so they must be set there and not in the constructor.
        /// </summary>
        protected string PortName;
        protected int Baud;
        protected Parity Parity;
        protected int DataBits;
        protected StopBits StopBits;
        /// <summary>
        /// When true, ReceiveByte answers each incoming ENQ with an ACK at once, and the ENQ byte
        /// never reaches the receive buffer.
        /// </summary>
        protected bool AckIncomingEnq;
        /// <summary>
        /// Holds DateTime ticks (100 ns units) of the last ENQ that was answered, not milliseconds.
        /// </summary>
        protected long LastEnqTickCount;
        /// <summary>
        /// When true, the send loop stops waiting for a plain ACK and counts the first write as
        /// acknowledged, and ReceiveByte lets OnMessageReceived decide whether a completed packet
        /// gets the normal ACK.
        /// </summary>
        protected bool UseAlternateAcks;
        /// <summary>
        /// When true, every completed, LRC-valid packet is also passed to OnMessageReceived as soon
        /// as its LRC arrives.
        /// </summary>
        protected bool AsyncMessagesExpected;
        /// <summary>
        /// Two minutes, in milliseconds.
        /// </summary>
        protected const int UserPromptWaitTime = 120000;
        private const char StartMessage = STX;
        private const char EndMessage = ETX;
        /// <summary>
        /// Milliseconds to sleep between polls of the receive flags in every wait loop; subclasses
        /// may raise or lower it.
        /// </summary>
        protected int DefaultReceiveDataWaitTime = 100;
        /// <summary>
        /// Left at 0 unless a subclass sets it, in which case sends are not delayed.
        /// </summary>
        protected int DefaultMinimumSendDelay;

        /// <summary>
        /// Returns the stored setting only when OverrideSerialTiming is on. Otherwise it forces the
        /// stored value back to the default and saves it. Example: default 100, stored 250,
        /// override off: the setting is rewritten to 100, saved, and 100 is returned. Storage is
        /// written only when the two values differ.
        /// </summary>
        private int ReceiveDataWaitTime
        {
            get
            {
                if (MyDeviceSettings.OverrideSerialTiming) return MyDeviceSettings.ReceiveDataWaitTime;

                if (MyDeviceSettings.ReceiveDataWaitTime == DefaultReceiveDataWaitTime) return DefaultReceiveDataWaitTime;

                MyDeviceSettings.ReceiveDataWaitTime = DefaultReceiveDataWaitTime;
                MyDeviceSettings.WriteChangesToStorage();
                return DefaultReceiveDataWaitTime;
            }
        }
        /// <summary>
        /// Same rule as ReceiveDataWaitTime: the stored delay wins only under OverrideSerialTiming,
        /// and any other stored value is reset to DefaultMinimumSendDelay and saved.
        /// </summary>
        private int MinimumSendDelay
        {
            get
            {
                if (MyDeviceSettings.OverrideSerialTiming) return MyDeviceSettings.MinimumSendDelay;

                if (MyDeviceSettings.MinimumSendDelay == DefaultMinimumSendDelay) return DefaultMinimumSendDelay;

                MyDeviceSettings.MinimumSendDelay = DefaultMinimumSendDelay;
                MyDeviceSettings.WriteChangesToStorage();
                return DefaultMinimumSendDelay;
            }
        }
        private SerialPort _comPort;
        /// <summary>
        /// Taken in port_DataReceived so that two DataReceived callbacks never feed ReceiveByte at
        /// the same time.
        /// </summary>
        private readonly object _lockToken = new object(); //used as a lock around resources potentially shared between threads
        private readonly RcvData _rcvdData;
        /// <summary>
        /// One-shot flag: the multi-configuration send sets it so that the next SendSensitiveString
        /// call does not wipe the alternate configurations it just loaded. The send clears the flag
        /// again.
        /// </summary>
        private bool _alreadyCleared;
        /// <summary>
        /// Set only by the UnitTest helpers. After that, SetupPort skips opening a port, sends
        /// return after the test write, and ReceiveByte sends no ACK or NAK replies.
        /// </summary>
        private bool _unitTesting;

        /// <summary>
        /// Read by the send wait loops through AsyncCancelled; setting it from another thread ends
        /// those waits early.
        /// </summary>
        protected bool _asyncCancelled;

        private bool _readSerialData;
        private Thread _readDataThread;

        /// <summary>
        /// Subclasses return false when the device cannot be brought to its idle screen; Init
        /// treats that as an initialization failure and closes the port.
        /// </summary>
        protected abstract bool SetToIdlePrompt(bool needToReset = true);
        protected abstract void GetPortSettings();

        internal SerialDevice()
        {
            DeviceInitialized = false;
            OperationCancelled = false;
            _comPort = null;
            _rcvdData = new RcvData();
        }

        /// <summary>
        /// Closing from the finalizer means a forgotten Close still restores the idle prompt and
        /// releases the port, but only when the object is collected.
        /// </summary>
        ~SerialDevice()
        {
            Close();
        }

        /// <summary>
        /// Lets a subclass force writes through after the PC side has cancelled, for example to
        /// send the device its own cancel command.
        /// </summary>
        protected virtual bool CancelingDevice()
        {
            return false;
        }


        /// <summary>
        /// GetPortSettings runs first so the fields it fills are ready for the SerialPort
        /// constructor. The DataReceived handler is attached only after Open succeeds. Any
        /// exception is logged and reported as false rather than thrown.
        /// </summary>
        protected bool SetupPort()
        {
            StandardMethodEnter(MethodInfo.GetCurrentMethod().Name);

            try
            {
                GetPortSettings();

                if (_unitTesting) return true;

                _comPort = new SerialPort(PortName, Baud, Parity, DataBits, StopBits);
                _comPort.Open();
                _comPort.DataReceived += port_DataReceived;

                // Be sure to give the port a chance to finish initializing before we start talking
                Thread.Sleep(10);

                return true;
            }
            catch (Exception e2)
            {


                Log.LogMessage("Exception in SetupPort " + e2);

                return false;
            }
            finally
            {
                StandardMethodExit(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Adds the "COM" prefix when the stored setting is a bare number. Example: "3" becomes
        /// "COM3", and "COM3" stays as it is.
        /// </summary>
        protected String GetPort()
        {
            String pcici = MyDeviceSettings.CommPort;

            if (!pcici.Contains("COM"))
                return "COM" + pcici;
            else
                return pcici;
        }

        /// <summary>
        /// Detaches the DataReceived handler before closing, so no callback reads from a port that
        /// is being torn down. If _comPort is null, the resulting exception is caught and false is
        /// returned.
        /// </summary>
        protected bool ClosePort()
        {
            StandardMethodEnter(MethodInfo.GetCurrentMethod().Name);

            try
            {
                Log.LogMessage("ComPort->Closing - Thread Cleanup");
                _comPort.DataReceived -= port_DataReceived;

                Log.LogMessage("ComPort->Closing - Resource Cleanup");

                // Close the COM port
                _comPort.Close();
                _comPort = null;
                DeviceInitialized = false;

                Log.LogMessage("ComPort->Open = false (ClosePINPad)");

                Log.LogMessage("ComPort->Closing - Success");
                return true;
            }
            catch (System.IO.IOException e4)
            {
                // An IOException raised from inside SerialPort.Dispose is recognised by its text
                // and treated as a completed close: the port reference is dropped and success is
                // reported.
                if (e4.ToString().Contains("System.IO.Ports.SerialPort.Dispose(Boolean disposing)"))
                {
                    Log.LogMessage("System.IO.Ports.SerialStream.Dispose Failure");
                    _comPort = null;
                    DeviceInitialized = false;
                    return true;
                }

                Log.LogMessage("IOException in ClosePort " + e4);

                return false;
            }
            catch (Exception e5)
            {
                Log.LogMessage("Exception in ClosePort " + e5);

                return false;
            }
            finally
            {
                StandardMethodExit(MethodInfo.GetCurrentMethod().Name);
            }
        }


        #region Functions used by child classes


        /// <summary>
        /// The slideshow timer is prepared on every call, even when the device is already
        /// initialized. The port is opened and the device reset or set idle only the first time.
        /// Any failure after the port opens closes it again and returns DeviceInitError.
        /// </summary>
        public override ResponseCodes Init()
        {
            StandardMethodEnter(MethodInfo.GetCurrentMethod().Name);

            try
            {
                if (SupportsFeature(Features.AutomatedSlideShow) && MyDeviceSettings.SlideShowEnabled == 1 && !SlideShowLocked)
                {
                    // Start and pause are clamped to at least 5 seconds. Example: a stored start
                    // of 2 becomes 5, giving a 5000 ms timer interval.
                    if (MyDeviceSettings.SlideShowStart < 5)
                        MyDeviceSettings.SlideShowStart = 5;

                    if (MyDeviceSettings.SlideShowPause < 5)
                        MyDeviceSettings.SlideShowPause = 5;

                    SlideShowTimer.Interval = (MyDeviceSettings.SlideShowStart * 1000);
                    // Removing before adding keeps a repeated Init from attaching the handler
                    // twice.
                    SlideShowTimer.Elapsed -= OnAutomatedSlideShowTimeElapsed;
                    SlideShowTimer.Elapsed += OnAutomatedSlideShowTimeElapsed;
                    // Enabled then Stop leaves the timer off, with the handler attached once.
                    SlideShowTimer.Enabled = true;
                    SlideShowTimer.Stop();
                }

                if (DeviceInitialized)
                    return ResponseCodes.Success;


                if (SetupPort())
                {
                    if (SupportsFeature(Features.AutomatedSlideShow) && MyDeviceSettings.SlideShowEnabled == 1)
                    {
                        // With the slideshow enabled, a full Reset is used instead of the idle
                        // prompt; any nonzero code counts as failure.
                        if ((int)Reset() != 0)
                        {
                            Close();
                            return ResponseCodes.DeviceInitError;
                        }
                    }
                    else if (!SetToIdlePrompt())
                    {
                        Close();
                        return ResponseCodes.DeviceInitError;
                    }

                    DeviceInitialized = true;

                    return ResponseCodes.Success;
                }

                return ResponseCodes.DeviceInitError;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.DeviceInitError;
            }
            finally
            {
                StandardMethodExit(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Also clears the PC-side response state, whereas ClearSerialData empties only the serial
        /// receive buffer.
        /// </summary>
        protected void ClearReceivedData()
        {
            ClearPcResponse();
            _rcvdData.Clear();
        }

        protected void ClearSerialData()
        {
            _rcvdData.Clear();
        }

        /// <summary>
        /// The device is only told to go idle, and the port closed, when a port exists and is open;
        /// otherwise this only stops the slideshow timer. It always returns Success.
        /// </summary>
        public override ResponseCodes Close()
        {
            if (SupportsFeature(Features.AutomatedSlideShow) && SlideShowTimer != null)
            {
                SlideShowTimer.Stop();
                SlideShowTimer.Elapsed -= OnAutomatedSlideShowTimeElapsed;
            }

            if (_comPort != null)
                if (_comPort.IsOpen)
                {
                    if (DeviceInitialized)
                        SetToIdlePrompt();

                    ClearReceivedData();

                    ClosePort();
                }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Chooses how the reply is parsed. With no configurations it is a plain text reply. With
        /// exactly one configuration, that configuration's binary settings are used. With two or
        /// more, the reply's message code picks the configuration once it arrives. Invalid lists
        /// fail before anything is written.
        /// </summary>
        protected bool SendSensitiveString(SensitiveString message, List<SendConfiguration> configurations)
        {
            if (configurations == null || configurations.Count == 0)
                return SendSensitiveString(message, true);

            if (configurations.Count == 1)
                return SendSensitiveString(message, true, configurations[0].BinaryResponse,
                                  configurations[0].LengthOffset, configurations[0].NumberOfLengthBytes,
                                  configurations[0].AsciiLength);

            // The buffer is cleared before the configurations are loaded, and _alreadyCleared
            // stops the send from clearing them away again.
            _rcvdData.Clear();
            _alreadyCleared = true;

            if (!_rcvdData.PrepareForOptionalMessages(configurations))
            {
                _rcvdData.Clear();
                _alreadyCleared = false;
                return false;
            }

            return SendSensitiveString(message, true);
        }

        protected bool SendNonSensitiveString(string message, bool waitForResponse, bool binaryResponse,
                                             int lengthOffset, int numberOfLengthBytes, bool asciiLength = false, bool p16Length = false)
        {
            if (message == null)
                return false;

            return SendSensitiveString(new SensitiveString(message), waitForResponse, binaryResponse,
                                  lengthOffset, numberOfLengthBytes, asciiLength, p16Length);
        }

        /// <summary>
        /// Pauses for MinimumSendDelay, then adds the LRC to anything other than a bare ACK or NAK.
        /// The message is written up to four times (failures counts 1 through 4). Each attempt
        /// waits up to 4000 ms for an ACK or NAK and then, if asked, up to 4000 ms more for a
        /// complete reply packet. A NAK or a timeout leads to another attempt, and an ACK ends the
        /// loop with true.
        /// </summary>
        protected bool SendSensitiveString(SensitiveString message, bool waitForResponse, bool binaryResponse,
                                          int lengthOffset, int numberOfLengthBytes, bool asciiLength = false, bool p16Length = false)
        {
            StandardMethodEnter(MethodInfo.GetCurrentMethod().Name);

            Thread.Sleep(MinimumSendDelay);

            bool acked = false; //our success, or failure.
            int failures = 0;

            if (SensitiveString.IsNullOrEmpty(message))
                return false;

            // A single ACK or NAK character is sent as it is, with no LRC and no wait for a reply.
            if (!message.Equals(ACK) && !message.Equals(NAK))
            {
                if (!_alreadyCleared)
                    _rcvdData.Clear();

                //appends the LRC, and start/stop if needed.
                //LRC calculation does not include start/end of message chars.
                message.Append(Utility.ComputeLrc(message));

                // Binary framing must be set while the receive buffer is empty, which is why the
                // clear above comes first; PrepareForBinaryData refuses once bytes have arrived.
                if (binaryResponse)
                    _rcvdData.PrepareForBinaryData(lengthOffset, numberOfLengthBytes, asciiLength, p16Length);
            }

            // Consumed here, so only the send immediately after a multi-configuration setup skips
            // the clear.
            _alreadyCleared = false;

            if (Mode.isDebugSecure)
                Log.LogMessage("<SND> " + message);

            while (!acked && failures <= 3 && !OperationCancelled)
            {
                failures++;

                Log.LogDebug("-- 0");
                // A message equal to STX alone empties the buffer before each attempt.
                if (message.Equals(StartMessage))
                    _rcvdData.Clear();

                // Resetting the NAK flag before each resend lets the next wait detect a fresh NAK
                // rather than the one that caused the retry.
                if (!message.Equals(ACK) && !message.Equals(NAK))
                    _rcvdData.NakReceived = false;

                Log.LogDebug("-- 1");

                // Send the data to the PINpad uController
                byte[] transmissionBuffer = new byte[message.Length];

                // Copy the message into an array for the serial port
                for (int counter = 0; counter < message.Length; counter++)
                {
                    // Each char is cast to a byte, so only its low 8 bits are transmitted.
                    transmissionBuffer[counter] = (byte)message[counter];
                }

                try
                {
                    if (_unitTesting)
                    {
                        WriteToUnitTestComPort(transmissionBuffer, 0, message.Length);
                        return true;
                    }

                    // Once the PC side has cancelled, nothing is written unless the subclass
                    // reports through CancelingDevice that this write is itself the cancel.
                    if (!PcCancelled() || CancelingDevice())
                    {
                        _comPort.Write(transmissionBuffer, 0, message.Length);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception eR)
                {
                    Log.LogMessage("!! PutString Exception - " + eR.Message);
                    return false;
                }

                Log.LogDebug("-- 2");

                if (message.Equals(ACK) || message.Equals(NAK))
                {
                    acked = true;
                    break;
                }


                Log.LogDebug("-- 3");
                var startTime = DateTime.Now;
                // Phase one waits for an ACK or NAK. It also ends early on a 4000 ms timeout, a PC
                // or async cancel, a PC response, or when alternate acks are in use.
                // ApplicationDoEvents keeps the UI thread responsive while it sleeps.
                while (!_rcvdData.AckReceived && !_rcvdData.NakReceived&& DateTime.Now.Subtract(startTime).TotalMilliseconds < 4000 && !PcCancelled() && !AsyncCancelled() && !PcResponded() && !UseAlternateAcks)
                {
                    System.Threading.Thread.Sleep(ReceiveDataWaitTime);
                    CrossPlatformUtilities.ApplicationDoEvents();
                }

                Log.LogDebug("-- 4");
                startTime = DateTime.Now;
                if (waitForResponse)
                {
                    // Phase two runs even after a NAK. Its timer restarts, so one attempt can take
                    // up to about 8 seconds.
                    while (!_rcvdData.Received_EntirePacket() && DateTime.Now.Subtract(startTime).TotalMilliseconds < 4000 && !PcCancelled() && !AsyncCancelled() && !PcResponded() && !UseAlternateAcks)
                    {
                        System.Threading.Thread.Sleep(ReceiveDataWaitTime);
                        CrossPlatformUtilities.ApplicationDoEvents();
                    }
                }

                Log.LogDebug("-- 5");
                // Only an ACK, or the alternate-ack mode, counts as success. A NAK or silence goes
                // back to the top of the loop while attempts remain and no cancel is set.
                if (_rcvdData.AckReceived || UseAlternateAcks)
                {
                    acked = true;
                    break;
                }
            }

            if (!acked)
                Log.LogMessage("-- 6");

            StandardMethodExit(MethodInfo.GetCurrentMethod().Name);
            return acked;
        }



        private bool AsyncCancelled()
        {
            return _asyncCancelled;
        }

        private void WriteToUnitTestComPort(byte[] buffer, int p1, int p2)
        {
        }

        /// <summary>
        /// Passes -1 for the offset and byte count, which leaves binary length detection off.
        /// </summary>
        protected bool SendSensitiveString(SensitiveString message, bool waitForResponse = false)
        {
            return SendSensitiveString(message, waitForResponse, false, -1, -1);
        }

        protected bool SendNonSensitiveString(string message, bool waitForResponse = false)
        {
            if (message == null)
                return false;

            return SendSensitiveString(new SensitiveString(message), waitForResponse, false, -1, -1);
        }

        /// <summary>
        /// The bytes are wrapped in a SensitiveString and go through the same LRC, retry and wait
        /// path as string messages.
        /// </summary>
        protected bool SendBufferAndPurge(byte[] buffer, bool waitForResponse = false, bool binaryResponse = false, int lengthOffset = -1, int numberOfLengthBytes = -1, bool asciiLength = false, bool p16Length = false)
        {
            return SendSensitiveString(new SensitiveString(buffer), waitForResponse, binaryResponse,
                   lengthOffset, numberOfLengthBytes, asciiLength, p16Length);
        }

        protected bool SendBufferAndPurge(byte[] buffer, List<SendConfiguration> configurations)
        {
            return SendSensitiveString(new SensitiveString(buffer), configurations);
        }

        /// <summary>
        /// Writes only the ACK or NAK character and returns true. Any other character is ignored
        /// and false is returned. Replies are sent at once, from the thread that received the data.
        /// </summary>
        private bool SendACK_NAK(char nakOrAck)
        {
            switch (nakOrAck)
            {
                case ACK:
                case NAK:
                    if (Mode.isDebugSecure)
                        Log.LogStatus("Replying with <SND> " + nakOrAck);

                    _comPort.Write(nakOrAck.ToInternalString());
                    return true;
                default:
                    return false;
            }

        }

        protected SensitiveString WaitForSinglePacket(int timeout = 5000)
        {
            return WaitForSinglePacket(timeout, false);
        }

        protected SensitiveString WaitForRawPacket(int timeout)
        {
            return WaitForSinglePacket(timeout, true);
        }

        /// <summary>
        /// A timeout of 0 waits with no limit. A packet already in the queue is returned before the
        /// packet in RawData. When the PC side cancels, the result is an empty string, and it is
        /// also empty when nothing arrives in time, so callers never receive null.
        /// </summary>
        private SensitiveString WaitForSinglePacket(int timeout, bool binary)
        {
            var startTime = DateTime.Now;
            SensitiveString data = null;

            bool waitForever = timeout == 0;
            // The loop ends as soon as either the live buffer holds a complete packet or an
            // earlier packet is already queued.
            while (!_rcvdData.Received_EntirePacket() && !_rcvdData.HasQueuedPacket() &&
                   (waitForever || DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout) &&
                    !PcCancelled() && !PcResponded())
            {
                System.Threading.Thread.Sleep(ReceiveDataWaitTime);
            }

            if (PcCancelled()) return new SensitiveString();

            if (_rcvdData.HasQueuedPacket())
            {
                // The raw form keeps every byte between STX and ETX and leaves framing bytes
                // inside a binary payload alone; the plain form also drops non-printable
                // characters.
                if (binary)
                    data = _rcvdData.GetQueuedPacketRawData();
                else
                    data = _rcvdData.GetQueuedPacketData();
            }
            else if (_rcvdData.Received_EntirePacket())
            {
                if (binary)
                    data = _rcvdData.GetRawData();
                else
                    data = _rcvdData.GetData();
            }

            return data ?? new SensitiveString();
        }

        #endregion

        #region Events and Delegates
        /// <summary>
        /// Runs once per received byte, under _lockToken when called from the DataReceived handler.
        /// Bytes are tested in this order: an ENQ to be answered, a standalone ACK or NAK, an EOT
        /// from a PinPad1000, and then ordinary packet data. After a packet byte, a just-completed
        /// packet gets its ACK or NAK reply.
        /// </summary>
        private void ReceiveByte(byte singleCharacter)
        {
            if (AckIncomingEnq && singleCharacter == ENQ)
            {
                SendACK_NAK(ACK);
                LastEnqTickCount = DateTime.Now.Ticks;
                Log.LogStatus("<RCV> ENQ");
                return;
            }

            // An ACK- or NAK-valued byte counts as a control byte only when it cannot be the LRC
            // that follows ETX and is not inside a binary payload, since either of those may hold
            // the same value.
            if (singleCharacter == ACK && !_rcvdData.ExpectingLrc() && !_rcvdData.ReceivingBinaryData())
            {
                _rcvdData.AckReceived = true;
                Log.LogStatus("<RCV> ACK");
            }
            else if (singleCharacter == NAK && !_rcvdData.ExpectingLrc() && !_rcvdData.ReceivingBinaryData())
            {
                _rcvdData.NakReceived = true;
                Log.LogStatus("<RCV> NAK");
            }
            else if (this is Verifone.PinPad1000 && singleCharacter == EOT && !_rcvdData.ExpectingLrc())
            {
                // The EOT is turned into an empty framed packet (STX, ETX and its LRC), so
                // anything waiting for a complete packet wakes up, and it also counts as an ACK.
                _rcvdData.Clear();

                using (var info = new SensitiveString())
                {
                    info.Append(StartMessage);
                    info.Append(EndMessage);
                    info.Append(Utility.ComputeLrc(info));

                    _rcvdData.Receive(info);
                }

                Log.LogStatus("<RCV> EOT");
                _rcvdData.AckReceived = true;

                return;
            }
            else
            {
                using (var receivedByte = new SensitiveString())
                {
                    receivedByte.Append((char)singleCharacter);
                    _rcvdData.Receive(receivedByte);
                }

                if (Mode.isDebugSecure)
                    Log.LogDebugDetail("<RCV> " + _rcvdData.RawData);
            }


            // PendingAck and PendingNak reset themselves when read, so each completed packet is
            // answered exactly once here. PendingNak is checked only when no ACK was pending.
            if (_rcvdData.PendingAck && !_unitTesting)
            {
                if (Mode.isDebugSecure)
                    Log.LogStatus("Received: " + _rcvdData.RawData);

                // Peek leaves the packet queued, so a later WaitForSinglePacket can still dequeue
                // it.
                if (AsyncMessagesExpected)
                    OnMessageReceived(_rcvdData.GetDataPackets().Peek());

                if (UseAlternateAcks)
                {
                    var queuedPackets = _rcvdData.GetDataPackets();
                    if (queuedPackets == null || queuedPackets.Count == 0)
                    {
                        Log.LogError("ReceiveByte error, missing packet");
                        return;
                    }

                    // When the subclass handles the packet, it is removed from the queue and no
                    // standard ACK is sent from here. When the subclass declines it, the normal
                    // ACK is sent instead.
                    if (OnMessageReceived(queuedPackets.Peek()))
                    {
                        if (queuedPackets.Count > 0)
                            queuedPackets.Dequeue();
                    }
                    else
                        SendACK_NAK(ACK);
                }
                else
                    SendACK_NAK(ACK);
            }
            else if (_rcvdData.PendingNak && !_unitTesting)
            {
                if (Mode.isDebugSecure)
                    Log.LogStatus("Received: " + _rcvdData.RawData);

                SendACK_NAK(NAK);
            }
        }

        protected virtual bool OnMessageReceived(SensitiveString alternateAck)
        {
            return false;
        }

        /// <summary>
        /// The byte copy made for the write is wiped with Cleanse straight afterwards, so the
        /// cleartext does not stay in that array.
        /// </summary>
        protected virtual bool SendAlternateAck(SensitiveString data)
        {
            Log.LogDebug("Sending Async ACK");
            Log.LogDebug(data.ToString());

            var bytes = data.GetBytes();
            _comPort.Write(bytes, 0, bytes.Length);
            SensitiveString.Cleanse(bytes);

            return true;
        }

        /// <summary>
        /// Reads exactly the BytesToRead count taken when the event fired, and bytes that arrive
        /// later trigger another event. Exceptions are logged rather than rethrown, so one bad byte
        /// does not break the port's event thread.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_lockToken)
            {
                try
                {
                    var bytesToRead = _comPort.BytesToRead;
                    Log.LogDebugDetail("<RCV> " + bytesToRead + " characters");

                    var byteArray = new byte[bytesToRead];
                    _comPort.Read(byteArray, 0, byteArray.Length);

                    for (var i = 0; i < bytesToRead; i++)
                    {
                        ReceiveByte(byteArray[i]);
                    }
                }
                catch (Exception eI)
                {
                    Log.LogException(eI, true);
                }
            }
        }

        /// <summary>
        /// A polling alternative to the DataReceived event: it keeps reading while _readSerialData
        /// is true and sleeps 10 ms between passes. Errors other than a thread abort are logged and
        /// the loop carries on.
        /// </summary>
        private void port_ReadData()
        {
            var bytesToRead = 0;

            while (_readSerialData)
            {
                try
                {
                    bytesToRead = _comPort.BytesToRead;

                    if (bytesToRead > 0)
                    {
                        Log.LogDebugDetail("<RCV> " + bytesToRead + " characters");

                        var byteArray = new byte[bytesToRead];
                        _comPort.Read(byteArray, 0, byteArray.Length);

                        for (var i = 0; i < bytesToRead; i++)
                        {
                            ReceiveByte(byteArray[i]);
                        }
                    }

                    if (Thread.CurrentThread.ThreadState == ThreadState.Running)
                    {
                        try
                        {
                            Thread.Sleep(10);
                        }
                        catch (Exception)
                        {
                            // loop switch isn't cool with Thread.Sleep.. 
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // no big deal
                }
                catch (Exception eI)
                {
                    Log.LogException(eI, true);
                }
            }
        }
        #endregion

        #region Unit Testing Support
        /// <summary>
        /// Binary framing is set only when the receive buffer is empty, as it is in the real send
        /// path.
        /// </summary>
        internal bool UnitTestSendString(bool binaryResponse, int lengthOffset, int numberOfLengthBytes)
        {
            _unitTesting = true;

            if (binaryResponse)
                _rcvdData.PrepareForBinaryData(lengthOffset, numberOfLengthBytes, false);

            return true;
        }

        /// <summary>
        /// Feeds the bytes straight to ReceiveByte without a lock. _unitTesting stops any ACK or
        /// NAK from being written back.
        /// </summary>
        internal void UnitTestReceiveBytes(byte[] bytes)
        {
            _unitTesting = true;

            foreach (var receivedbyte in bytes)
            {
                ReceiveByte(receivedbyte);
            }
        }

        internal SensitiveString UnitTestWaitForSinglePacket()
        {
            _unitTesting = true;
            return WaitForSinglePacket(100);
        }

        internal SensitiveString UnitTestWaitForRawPacket()
        {
            _unitTesting = true;
            return WaitForRawPacket(100);
        }
        #endregion


        /// <summary>
        /// Already-queued packets are returned at once. Otherwise the method waits for one complete
        /// packet, then keeps waiting while bytes have arrived within the last second, so that
        /// trailing packets are collected. It returns the internal queue, not a copy, or null on
        /// timeout or cancel. A timeout of 0 waits with no limit, and a negative one returns null
        /// unless packets are already queued.
        /// </summary>
        protected Queue<SensitiveString> WaitForMultiplePackets(int timeout, bool dataReceived)
        {

            // StartWaiting zeroes the last-byte time. MillisecondsSinceLast then reports 0 until a
            // new byte arrives, so the settle loop below runs until the timeout.
            if (!dataReceived)
                _rcvdData.StartWaiting();

            bool waitForever = timeout == 0;
            var startTime = DateTime.Now;

            CrossPlatformUtilities.ApplicationDoEvents();
            var packets = _rcvdData.GetDataPackets();
            if (packets != null && packets.Count > 0)
                return packets;

            // waitForever was computed from the original value, so a negative timeout becomes a
            // zero-length wait, not an endless one.
            if (timeout < 0)
                timeout = 0;

            // Wait...
            while (!_rcvdData.Received_EntirePacket() && (waitForever || DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout) && !PcCancelled())
            {
                System.Threading.Thread.Sleep(ReceiveDataWaitTime);
            }

            // ...a little more
            while (_rcvdData.MillisecondsSinceLast() < 1000 && (waitForever || DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout) && !PcCancelled())
            {
                System.Threading.Thread.Sleep(ReceiveDataWaitTime);
            }

            if (waitForever || DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)
                if (!PcCancelled() && _rcvdData.Received_EntirePacket())
                    return _rcvdData.GetDataPackets();

            return null;
        }

        /// <summary>
        /// Returns whatever has been buffered so far, even if no packet is complete, with the
        /// leading STX skipped and everything from the first framing ETX on cut off.
        /// </summary>
        protected SensitiveString LookAtBytes()
        {
            CrossPlatformUtilities.ApplicationDoEvents();
            return _rcvdData.GetRawData() ?? new SensitiveString();
        }

        //in the event we have an alternate message we'd like to be configured for
        public class SendConfiguration
        {
            // The Message Code
            public String MessageCode;

            //whether binary data will be sent back by pinpad (PSI L3)
            //requires 'length of data' be provided...
            public bool BinaryResponse;

            //how many bytes the length of data is (PSI L3)
            public int NumberOfLengthBytes;

            // Used to calculate the data length (PSI L3)
            public int LengthOffset;

            // Length is sent in ascii (PSI L4)
            public bool AsciiLength;

        }

        /// <summary>
        /// Holds the bytes received for the current packet and the packets already completed.
        /// Binary mode is set by PrepareForBinaryData, or by a matching alternate configuration. In
        /// binary mode a length field at a fixed offset gives _lastBinaryChar, the last payload
        /// index. The search for ETX starts after that index, so ETX or STX values inside the
        /// payload are not read as framing.
        /// </summary>
        private class RcvData
        {
            /// <summary>
            /// Each entry is a payload between STX and ETX, without the framing bytes or the LRC.
            /// </summary>
            private readonly Queue<SensitiveString> _packets;
            private long _lastTickCount;
            /// <summary>
            /// Index in RawData of the last byte of the binary payload; 0 means no binary payload
            /// has been measured.
            /// </summary>
            private int _lastBinaryChar;
            private bool _nakReceived;
            private bool _pendingNak;
            private bool _pendingAck;
            private int _numberLengthBytes;
            private int _binaryDataLengthOffset;
            private Boolean _asciiLength;
            private Boolean _p16Length;
            private List<SendConfiguration> _alternateMessageConfigurations;
            internal SensitiveString RawData { get; private set; }
            internal bool AckReceived { get; set; }
            internal bool NakReceived { get { return _nakReceived; } set { _nakReceived = value; } }

            internal bool PendingAck { get { if (_pendingAck) { _pendingAck = false; return true; } return false; } }
            internal bool PendingNak { get { if (_pendingNak) { _pendingNak = false; return true; } return false; } }

            public RcvData()
            {
                _packets = new Queue<SensitiveString>();
                _lastTickCount = 0;
                Clear();
            }

            public bool HasQueuedPacket()
            {
                return _packets.Count > 0;
            }

            /// <summary>
            /// Looks for ETX only after _lastBinaryChar. Example: RawData STX,'A','B',ETX with
            /// _lastBinaryChar 0 searches "AB" plus ETX from index 1 and returns 3. It returns -1
            /// while the buffer does not yet reach past the payload.
            /// </summary>
            private int GetPositionOfEtx()
            {
                // ETX may be part of the binary LRC
                if (RawData.Length <= _lastBinaryChar + 1)
                    return -1;

                try
                {
                    var dataAfterBinaryLrc = RawData.Substring(_lastBinaryChar + 1, RawData.Length - _lastBinaryChar - 1);

                    return dataAfterBinaryLrc.IndexOf(EndMessage) == -1 ?
                        -1 :
                        dataAfterBinaryLrc.IndexOf(EndMessage) + _lastBinaryChar + 1;
                }
                catch (Exception)
                {
                    return -1;
                }
            }


            /// <summary>
            /// Requires at least two entries, each with a non-blank message code that no other
            /// entry uses, 1 to 4 length bytes and a non-negative offset, even for entries with no
            /// binary reply. A list that fails any check is rejected and the current state is left
            /// untouched.
            /// </summary>
            public bool PrepareForOptionalMessages(List<SendConfiguration> options)
            {
                if (options == null || options.Count < 2) return false;

                var seenCodes = new HashSet<string>();
                foreach (var o in options)
                {
                    if (String.IsNullOrWhiteSpace(o.MessageCode)) return false;
                    if (o.NumberOfLengthBytes > 4 || o.NumberOfLengthBytes < 1) return false;
                    if (o.LengthOffset < 0) return false;
                    if (seenCodes.Contains(o.MessageCode)) return false;

                    seenCodes.Add(o.MessageCode);
                }

                _alternateMessageConfigurations = options;

                return true;
            }

            public bool PrepareForBinaryData(int lengthOffset, int numberOfLengthBytes, bool asciiLength = false, bool p16Length = false)
            {
                // Refuses once any byte is buffered, because the length field position is counted
                // from the start of the packet.
                if (numberOfLengthBytes > 4 || numberOfLengthBytes < 1) return false;
                if (lengthOffset < 0) return false;
                if (!SensitiveString.IsNullOrEmpty(RawData)) return false;

                _binaryDataLengthOffset = lengthOffset;
                _numberLengthBytes = numberOfLengthBytes;
                _asciiLength = asciiLength;
                _p16Length = p16Length;

                return true;
            }

            internal bool ExpectingLrc()
            {
                // True when ETX is the last byte received, meaning the next byte is the LRC. At
                // that point an ACK- or NAK-valued byte must be stored as the LRC, not treated as
                // a control byte.
                return GetPositionOfEtx() > 0 && GetPositionOfEtx() == RawData.Length - 1;
            }

            internal bool Received_EntirePacket()
            {
                if (!HasReceivedEtx())
                    return false;

                // Complete once at least one byte, the LRC, follows the framing ETX.
                return RawData.Length > GetPositionOfEtx() + 1;
            }

            private bool HasReceivedEtx()
            {
                return GetPositionOfEtx() >= 0;
            }

            /// <summary>
            /// XORs every byte after the first STX up to the next-to-last byte, ETX included, and
            /// compares the result with the byte after ETX. Example: STX,'A',ETX gives 0x41 ^ 0x03
            /// = 0x42, which must equal the LRC byte.
            /// </summary>
            private bool HasValidLrc()
            {
                byte calculatedLrc = 0;
                byte rceivedLrc = 0;

                if (!Received_EntirePacket())
                    return false;

                //lrc calculation doesnt include those special start/end of message chars
                //skip those and add up all the others.
                var substring = RawData.IndexOf(StartMessage) + 1;
                for (var a = substring; a < RawData.Length - 1; a++)
                {
                    calculatedLrc ^= (byte)RawData[a];
                }

                if (RawData.Length > GetPositionOfEtx())
                {
                    rceivedLrc = (byte)RawData[GetPositionOfEtx() + 1]; //lrc comes right after end of message char
                }

                return rceivedLrc == calculatedLrc;
            }

            /// <summary>
            /// Empties everything, including the queued packets, the binary framing and any pending
            /// alternate configurations.
            /// </summary>
            internal void Clear()
            {
                if (RawData == null)
                    RawData = new SensitiveString();
                else
                    RawData.Clear();

                _packets.Clear();
                AckReceived = false;
                _nakReceived = false;
                _pendingAck = false;
                _pendingNak = false;
                ClearBinaryState();
                _alternateMessageConfigurations = null;
            }

            /// <summary>
            /// An offset and byte count of -1 turn binary length detection off until binary mode is
            /// set up again.
            /// </summary>
            private void ClearBinaryState()
            {
                _lastBinaryChar = 0;
                _binaryDataLengthOffset = -1;
                _numberLengthBytes = -1;
            }

            /// <summary>
            /// Skips STX, stops at the first ETX, and drops any character outside printable ASCII
            /// (space to tilde).
            /// </summary>
            private SensitiveString GetData(SensitiveString rawData)
            {
                var clean = new SensitiveString();

                foreach (var c in rawData)
                {
                    if (c == StartMessage)
                        continue;

                    if (c == EndMessage)
                        break;

                    if (c < ' ' || c > '~')
                        continue;

                    clean.Append(c);
                }

                return clean;
            }

            /// <summary>
            /// Unlike GetData, non-printable bytes are kept, and STX or ETX count as framing only
            /// when they fall outside the binary payload range.
            /// </summary>
            private SensitiveString GetRawData(SensitiveString data)
            {
                var clean = new SensitiveString();

                for (var x = 0; x < data.Length; x++)
                {
                    if (data[x] == StartMessage && !InBinaryRange(x))
                        continue;

                    if (data[x] == EndMessage && !InBinaryRange(x))
                        break;

                    clean.Append(data[x]);
                }

                return clean;
            }

            internal SensitiveString GetQueuedPacketData()
            {
                try
                {
                    if (_packets.Count > 0)
                        return GetData(_packets.Dequeue());
                    return null;
                }
                catch
                {
                    return null;
                }
            }

            internal SensitiveString GetQueuedPacketRawData()
            {
                try
                {
                    if (_packets.Count > 0)
                        return GetRawData(_packets.Dequeue());
                    return null;
                }
                catch
                {
                    return null;
                }
            }

            internal SensitiveString GetData()
            {
                return GetData(RawData);
            }

            internal SensitiveString GetRawData()
            {
                return GetRawData(RawData);
            }

            //in case to many packets are received in the receive event, return a collection of them
            internal Queue<SensitiveString> GetDataPackets()
            {
                // Moves the current packet into the queue first, if it is complete, so callers see
                // it even before the next byte arrives.
                EnqueuePacketIfComplete();

                return _packets;
            }

            /// <summary>
            /// The payload is taken from index 1 to just before ETX, which assumes STX sits at
            /// index 0. Bytes after the LRC stay in RawData as the start of the next packet. Binary
            /// settings are then reset, so the next packet is parsed as text unless binary mode is
            /// configured again.
            /// </summary>
            private bool EnqueuePacketIfComplete()
            {
                if (Received_EntirePacket())
                {
                    _packets.Enqueue(RawData.Substring(1, GetPositionOfEtx() - 1));
                    if (RawData.Length > GetPositionOfEtx() + 2) //clear the previous packet out of the device's raw data
                    {
                        // Moves the index back by the number of bytes removed. Example: 10 bytes
                        // reduced to 1 takes 9 off, and anything below 0 is held at 0.
                        _lastBinaryChar -= RawData.Length;
                        RawData = RawData.Substring(GetPositionOfEtx() + 2,
                                               RawData.Length - GetPositionOfEtx() - 2);

                        _lastBinaryChar += RawData.Length;
                        if (_lastBinaryChar < 0)
                            _lastBinaryChar = 0;
                    }
                    else
                    {
                        RawData.Clear();
                        _lastBinaryChar = 0;
                    }
                    ClearBinaryState();

                    return true;
                }

                return false;
            }

            /// <summary>
            /// The order matters. A packet completed by the previous byte is queued before the new
            /// byte is appended. Alternate configurations are then matched, and the binary length
            /// is then read. Only after that can an ACK or NAK be flagged for a packet this byte
            /// completes.
            /// </summary>
            internal void Receive(SensitiveString data)
            {
                _lastTickCount = DateTime.Now.Ticks;

                EnqueuePacketIfComplete();

                RawData += data;

                HandleAlternateConfigurations();
                // DetectBinaryLength returns true while binary mode is on but the payload length
                // is not yet known, so no ACK or NAK is flagged during that stage.
                if (DetectBinaryLength() || !Received_EntirePacket()) return;

                if (HasValidLrc())
                    _pendingAck = true; // ACK
                else
                    _pendingNak = true; // NAK
            }

            //string receive/send supports binary data by a length prefix usually located at bytes 5 and 6 of a packet
            //detecting the length press supports
            private bool DetectBinaryLength()
            {
                // Runs only in binary mode and only until a nonzero payload length has been found.
                // A length of 0 leaves _lastBinaryChar at 0, so detection runs again on the next
                // byte.
                if (_lastBinaryChar != 0 || _binaryDataLengthOffset < 0) return false;

                if (RawData.Length >= _binaryDataLengthOffset + _numberLengthBytes)
                {
                    var dataLength = 0;
                    if (_asciiLength && _numberLengthBytes > 0)
                    {
                        // ASCII lengths have their leading zeros trimmed before parsing. Example:
                        // "0012" becomes 12, while "0000" trims to an empty string that does not
                        // parse and is taken as 0.
                        var length = RawData.Substring(_binaryDataLengthOffset, _numberLengthBytes).TrimStart("0".ToCharArray());
                        if (!length.TryParseInt32(out dataLength))
                            dataLength = 0;
                    }
                    else if (_p16Length)
                    {
                        // Only currently supports a two-byte length - don't currently have any responses in P16 with
                        // any othe length size (e.g. 1-byte or 4-byte)
                        if (_numberLengthBytes == 2 && RawData.Length >= _binaryDataLengthOffset + 3)
                        {
                            // Convert three characters into two nibbles
                            byte[] packed = new byte[] { (byte)RawData[_binaryDataLengthOffset], (byte)RawData[_binaryDataLengthOffset + 1], (byte)(RawData[_binaryDataLengthOffset + 2] & 0x3F) };
                            // The third character is masked to its low six bits before decoding,
                            // and only the first two decoded bytes are read as the length.
                            byte[] unpacked = Utility.P16DecodeData(packed, 0, 0); // 0, 0 means no compression or max data length constraints

                            // Aggregate data length from P16 encoded two bytes
                            int dataLengthBytes = (((int)unpacked[0] << 8) + unpacked[1]);

                            // Convert bytes into characters
                            int dataLengthChars = dataLengthBytes * 8 / 6;
                            if (dataLengthChars * 6 < dataLengthBytes * 8)
                                dataLengthChars++;

                            dataLength = dataLengthChars;
                        }
                    }
                    else
                    {
                        // combine each of the length bytes in order starting with the offset position
                        // to determine the length of the data that follows.
                        // length is sent in 'hex' format and not 'ascii format' just a minor gotcha.
                        if (_numberLengthBytes == 1)
                        {
                            dataLength = RawData[_binaryDataLengthOffset];
                        }
                        else if (_numberLengthBytes == 2)
                        {
                            int x = RawData[_binaryDataLengthOffset];
                            int y = RawData[_binaryDataLengthOffset + 1];
                            // Big-endian raw bytes. Example: 0x01, 0x2C gives 256 + 44 = 300.
                            dataLength = (x << 8) + y;
                        }
                        else if (_numberLengthBytes == 3)
                        {
                            int x = RawData[_binaryDataLengthOffset];
                            int y = RawData[_binaryDataLengthOffset + 1];
                            int z = RawData[_binaryDataLengthOffset + 2];
                            dataLength = (x << 16) + (y << 8) + z;
                        }
                        else if (_numberLengthBytes == 4)
                        {
                            int w = RawData[_binaryDataLengthOffset];
                            int x = RawData[_binaryDataLengthOffset + 1];
                            int y = RawData[_binaryDataLengthOffset + 2];
                            int z = RawData[_binaryDataLengthOffset + 3];
                            dataLength = (w << 24) + (x << 16) + (y << 8) + z;
                        }
                    }

                    if (dataLength == 0)
                    {
                        _lastBinaryChar = 0;
                    }
                    else
                    {
                        // Example: offset 5, two length bytes and length 300 put the last payload
                        // byte at 5 + 2 + 300 - 1 = 306.
                        _lastBinaryChar = (_binaryDataLengthOffset + _numberLengthBytes + dataLength) - 1; //-1 since we can't be real sure about the LRC on the end.
                    }
                }

                return true;
            }

            /// <summary>
            /// Returns 0 before any byte has arrived since StartWaiting, and also if the clock has
            /// gone backwards.
            /// </summary>
            internal long MillisecondsSinceLast()
            {
                var currentTicks = DateTime.Now.Ticks;
                if (_lastTickCount == 0 || currentTicks < _lastTickCount) return 0;

                return (currentTicks - _lastTickCount) / TimeSpan.TicksPerMillisecond;
            }

            internal void StartWaiting()
            {
                _lastTickCount = 0;
            }

            internal bool ReceivingBinaryData()
            {
                // True while the length bytes themselves are still arriving, or while a measured
                // payload has not yet been fully received. Binary mode must be on with a positive
                // offset.
                return ((_lastBinaryChar > 0 && _lastBinaryChar >= RawData.Length) || (RawData.Length >= _binaryDataLengthOffset && RawData.Length < _binaryDataLengthOffset + _numberLengthBytes))
                       && _binaryDataLengthOffset > 0;
            }

            private bool InBinaryRange(int position)
            {
                // Covers the length field and the payload, from the length offset to
                // _lastBinaryChar inclusive.
                return (_binaryDataLengthOffset > 0 && _lastBinaryChar > 0 && (position >= _binaryDataLengthOffset && position <= _lastBinaryChar));
            }

            /// <summary>
            /// Does nothing while a binary length is still pending detection. Otherwise, once the
            /// buffer is longer than a configuration's code, that configuration is dropped unless
            /// the packet starts with STX followed by its code. Example: codes "A1" and "B2" with
            /// buffer STX,'A','1': "B2" is removed and "A1" matches.
            /// </summary>
            private void HandleAlternateConfigurations()
            {
                if (_alternateMessageConfigurations == null || _alternateMessageConfigurations.Count == 0) return;
                if (_lastBinaryChar == 0 && _binaryDataLengthOffset >= 0) return;

                // The loop runs backwards so that RemoveAt does not shift the entries still to be
                // checked.
                for (var n = _alternateMessageConfigurations.Count - 1; n >= 0; n--)
                {
                    var alternate = _alternateMessageConfigurations[n];
                    if (RawData.Length <= alternate.MessageCode.Length) continue;

                    if (RawData.StartsWith(StartMessage + alternate.MessageCode))
                    {
                        if (alternate.BinaryResponse)
                        {
                            _binaryDataLengthOffset = alternate.LengthOffset;
                            _numberLengthBytes = alternate.NumberOfLengthBytes;
                            _asciiLength = alternate.AsciiLength;
                        }
                        // After a match, all configurations are discarded, so the choice is made
                        // only once per packet.
                        _alternateMessageConfigurations = null;
                        return;
                    }

                    _alternateMessageConfigurations.RemoveAt(n);
                }
            }
        }
    }
}
