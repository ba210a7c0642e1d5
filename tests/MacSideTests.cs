/*
 * Runs the request program and the protocol implementation in process, with the test environment's
 * folder standing in for the install location. The first test captures console output around the
 * program's entry point and compares it with the reply file it overwrote. The second points the
 * machine setting at the test folder and captures message boxes. It then shows that a bare
 * SHOWABOUT is answered without the program, while a transaction request needs a launcher script
 * before it runs.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using XWrapper;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The macOS side: DorvaTia, the program that runs one XpressLink2 request into a reply file,
    /// and RCM's XWrapper ProtocolImpl, which answers the framework's requests (through DorvaTia,
    /// started from the XpressLink2 folder). Both run on the Xamarin.Mac stand-in.
    /// </summary>
    public class MacSideTests : PinPadTestEnvironment
    {
        [Fact]
        public void DorvaTiaWritesTheReplyOverAnOldReplyFileAndToStdout()
        {
            var replyFile = Path.Combine(Dir, "reply.txt");
            File.WriteAllText(replyFile, "<old reply/>");
            var stdout = new StringWriter();
            var console = Console.Out;
            // Console output is swapped only for the call and restored in finally, so later tests
            // write to the real console even if Main throws.
            Console.SetOut(stdout);
            try
            {
                DorvaTia.MainClass.Main(new[] { "/TRANSACTIONTYPE:SHOWABOUT", replyFile });
            }
            finally
            {
                Console.SetOut(console);
            }

            var reply = File.ReadAllText(replyFile);
            Assert.Equal("0", (string)XDocument.Parse(reply).Root.Element("RESULT"));
            // Assert.EndsWith takes the expected ending first: the captured output must end with
            // the whole reply now in the file, which shows the old content was replaced.
            Assert.EndsWith(reply, stdout.ToString());
        }

        [Fact]
        public void ProtocolImplAnswersShowAboutItselfAndRunsOtherRequestsThroughDorvaTia()
        {
            const string InstallDirSetting = @"Software\TelriLin\EEPCInstallDirectory";
            var registry = new RegistrySettings();
            // The old value is kept so the finally block can restore the machine's own value, or
            // delete the setting if there was none.
            var oldInstallDir = registry.Read(InstallDirSetting, SettingScope.Machine);
            // DorvaTia runs in a process of its own: it finds the XpressLink2 folder through the setting.
            registry.Write(InstallDirSetting, Dir, SettingScope.Machine);
            var messageBox = new MessageBoxes();
            CrossPlatformUtilities.InjectForUnitTesting(messageBox);
            try
            {
                File.WriteAllText(Path.Combine(Dir, "XpressLink2", "VersionInfo.cfg"), "1.0\n");
                var protocol = new ProtocolImpl();

                Assert.Equal("", protocol.ExecuteRequest("SHOWABOUT"));
                Assert.Equal("RCM File Versions", Assert.Single(messageBox.Captions));
                Assert.StartsWith("Installed RCM File Versions:", Assert.Single(messageBox.Shown));
                Assert.Equal("Could not execute RCM Request, missing files", protocol.ExecuteRequest("/TRANSACTIONTYPE:SHOWABOUT"));

                var launcher = Path.Combine(Dir, "XpressLink2", "DorvaTia.app", "Contents", "MacOS", "DorvaTia");
                Directory.CreateDirectory(Path.GetDirectoryName(launcher));
                // A shell script that runs this test's build of the program under mono and passes
                // every argument on; the chmod below makes it executable.
                File.WriteAllText(launcher, "#!/bin/sh\nexec mono \"" + new Uri(typeof(DorvaTia.MainClass).Assembly.CodeBase).LocalPath + "\" \"$@\"\n");
                Run("chmod", "+x \"" + launcher + "\"");

                var reply = XDocument.Parse(protocol.ExecuteRequest("/TRANSACTIONTYPE:SHOWABOUT")).Root;
                Assert.Equal("0", (string)reply.Element("RESULT"));
                // The temporary result file the request goes through must be gone once the reply
                // is returned.
                Assert.False(File.Exists(Path.Combine(Dir, "XpressLink2", "ResultTemp.text")));
            }
            finally
            {
                CrossPlatformUtilities.InjectForUnitTesting(null);
                if (oldInstallDir == null)
                    registry.Delete(InstallDirSetting, SettingScope.Machine);
                else
                    registry.Write(InstallDirSetting, oldInstallDir, SettingScope.Machine);
            }
        }
    }
}
