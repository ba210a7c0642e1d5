using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using VelraLio.Hardware.PinPad.Models;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The rules the pin pad devices rest on: RBA framing and LRC on the serial line, the tag data
    /// of an RBA EMV reply and the device configuration check.
    /// </summary>
    public class PinPadProtocolTests : PinPadTestEnvironment
    {
        private const char Stx = '\x02', Etx = '\x03', Ack = '\x06', Nak = '\x15';
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>STX message ETX LRC, the LRC being the XOR of the message and ETX.</summary>
        private static string Frame(string message, bool goodLrc = true)
        {
            var lrc = message.Aggregate(Etx, (x, c) => (char)(x ^ c));
            return Stx + message + Etx + (char)(goodLrc ? lrc : lrc ^ 0x01);
        }

        [Fact]
        public void RbaDeviceFramesItsRequestsAndAcknowledgesOnlyRepliesWithAGoodLrc()
        {
            // An iPP320 on a port the test answers as the pin pad does: ACK each frame, then the
            // status reply to the status request ("11.").
            var port = new PinPadPort(request => request == "11." ? Frame("11.00") : null);
            var device = new RbaIpp320(port);
            var suppressIdle = PinPadBaseClass.SuppressIdlePrompt;
            PinPadBaseClass.SuppressIdlePrompt = true;
            try
            {
                Assert.Equal(ResponseCodes.Success, device.Init());
                Assert.Equal(Frame("11."), port.Written[0]);
                Assert.Equal(Ack.ToString(), port.Written[1]);

                port.Feed(Frame("11.01", goodLrc: false));
                bool timedOut;
                Assert.Equal("", device.WaitForMessage(2000, out timedOut).ToString());
                Assert.False(timedOut);
                Assert.Equal(Nak.ToString(), port.Written.Last());

                port.Feed(Frame("23.0"));
                Assert.Equal("23.0", device.WaitForMessage(2000, out timedOut).ToString());
                Assert.Equal(Ack.ToString(), port.Written.Last());

                // A frame the pin pad refuses is not delivered.
                port.Answer = Nak;
                Assert.False(device.SendMessageToDevice(Stx + "10." + Etx));
            }
            finally
            {
                device.Close();
                PinPadBaseClass.SuppressIdlePrompt = suppressIdle;
            }
        }

        [Fact]
        public void RbaEmvReplyTagsAreDecodedAsHexOrTextAndTheLastOfATagWins()
        {
            var reply = "33.02.0000" + '\x1c' + "T9F26:08:h0102030405060708" + '\x1c' + "T95:05:h0000000000"
                        + '\x1c' + "T50:04:aVISA" + '\x1c' + "T95:05:h0000008000" + '\x1c';
            var tags = new Dictionary<EmvTags, byte[]>();
            var rbaTags = new Dictionary<RbaEmvCustomTags, byte[]>();

            Assert.True(RbaUtility.ParseDataForTagsAndValues(new SensitiveString(reply), tags, rbaTags));

            Assert.Equal(3, tags.Count);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, tags[EmvTags.ApplicationCryptogram]);
            Assert.Equal("VISA", Latin1.GetString(tags[EmvTags.ApplicationLabel]));
            Assert.Equal(new byte[] { 0, 0, 0, 0x80, 0 }, tags[EmvTags.TerminalVerificationResults]);
        }

        [Fact]
        public void RbaVersionsCompareCharacterByCharacter()
        {
            // A letter in the last place is worth more than ten, and still below the next middle character.
            var utilities = new IngenicoUtilities();
            Assert.True(utilities.ParseRBAVersionNumber("230Q") < utilities.ParseRBAVersionNumber("2311"));
        }

        // The device list builds every device; the iCMP looks its Bluetooth port up through WMI
        // (here the stand-in, which finds no device).
        [Fact]
        public void DeviceConfigurationIsRefusedForADeviceNameNotInTheDeviceList()
        {
            Assert.False(new DeviceConfigurationData { DeviceName = "Ingenico iPP999" }.ValidateData());
            Assert.True(new DeviceConfigurationData { DeviceName = "Ingenico iSC480 (US EMV)" }.ValidateData());
        }

        /// <summary>
        /// The serial port as the device sees it: what the device writes is recorded and answered by
        /// the test; what the test feeds is read back by the device's receive timer.
        /// </summary>
        private class PinPadPort : ISerialPort
        {
            private readonly Queue<byte> _incoming = new Queue<byte>();
            private readonly Func<string, string> _reply;
            private readonly List<string> _written = new List<string>();
            public char Answer = Ack;

            public PinPadPort(Func<string, string> reply)
            {
                _reply = reply;
            }

            public List<string> Written
            {
                get { lock (_written) return _written.ToList(); }
            }

            public int BytesToRead
            {
                get { lock (_incoming) return _incoming.Count; }
            }

            public bool IsOpen { get; private set; }
            public int DataBits { get { return 8; } }
            public int WriteTimeout { get; set; }

            public void Open() { IsOpen = true; }
            public void Close() { IsOpen = false; }

            public int Read(byte[] buffer, int offset, int count)
            {
                lock (_incoming)
                {
                    var read = 0;
                    while (read < count && _incoming.Count > 0)
                        buffer[offset + read++] = _incoming.Dequeue();
                    return read;
                }
            }

            public void Write(string text)
            {
                lock (_written) _written.Add(text);
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                var frame = Latin1.GetString(buffer, offset, count);
                lock (_written) _written.Add(frame);
                Feed(Answer.ToString());
                var reply = _reply(frame.Substring(1, frame.Length - 3));
                if (reply != null)
                    Feed(reply);
            }

            public void Feed(string data)
            {
                lock (_incoming)
                    foreach (var b in Latin1.GetBytes(data))
                        _incoming.Enqueue(b);
            }
        }
    }
}
