/*
 * Drives PortConfigure through WindowsRcmSettings backed by a dictionary, with small classes that
 * record user notices and service restarts and report the process as elevated. One test checks
 * that an inverted range and a port outside the stored range are both refused by Save, with one
 * notice each, the stored port left as it was and no restart. The other checks that a port inside
 * the range is written back as text and triggers exactly one restart. The constructor loads the
 * dependency graph before any PortConfigure is built.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Settings;
using NORNEZA.Services.Host.Classes;
using NORNEZA.Services.Host.Dependancies;
using NORNEZA.Services.Host.Interfaces;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The tray program's port configuration (RCM) on its own settings class, over settings kept in
    /// memory instead of the registry.
    /// </summary>
    public class RcmHostTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so the graph is loaded before
        /// every test.
        /// </summary>
        public RcmHostTests()
        {
            // PortConfigure takes its web service setup from the container, which RCM's graph binds.
            NORNEZA.Services.Host.DependencyGraph.Load();
        }

        [Fact]
        public void PortConfigureRejectsAnInvertedRangeAndAPortOutsideTheRange()
        {
            // The stored range is 21113 to 21115 with 21113 current; both configurators below
            // share these settings and the same Answers and Controller, so notices and restarts
            // add up across them.
            var settings = new WindowsRcmSettings(new MemorySettings { { @"Software\TelriLin\RCM\PortRangeBegin", "21113" }, { @"Software\TelriLin\RCM\PortRangeEnd", "21115" }, { @"Software\TelriLin\RCM\CurrentUserPort", "21113" } });
            var user = new Answers();
            var controller = new Controller();

            var inverted = new PortConfigure(settings, user, controller, new Elevated());
            // A begin of 21120 above an end of 21110 makes the range inverted.
            inverted.SpecifiyNewPortRange(21120, 21110);
            var outside = new PortConfigure(settings, user, controller, new Elevated());
            // 21116 is one past the stored end of 21115, so it falls outside the range.
            outside.SpecifiyNewCurrentUserPort(21116);

            Assert.False(inverted.Save());
            Assert.False(outside.Save());
            // Notices holds titles only, in call order: the range refusal first, then the port
            // refusal.
            Assert.Equal(new[] { PortConfigure.Invalidportrangetitle, PortConfigure.Invalidcurrentporttitle }, user.Notices);
            // The current port still reads 21113, so neither refused Save wrote it.
            Assert.Equal(21113, settings.GetCurrentUserPort());
            Assert.Equal(0, controller.Restarts);
        }

        [Fact]
        public void PortConfigureSavesAPortInsideTheRangeAndRestartsTheService()
        {
            // The dictionary is kept in a variable so the raw stored string can be checked after
            // saving.
            var stored = new MemorySettings { { @"Software\TelriLin\RCM\PortRangeBegin", "21113" }, { @"Software\TelriLin\RCM\PortRangeEnd", "21115" }, { @"Software\TelriLin\RCM\CurrentUserPort", "21113" } };
            var controller = new Controller();
            var configure = new PortConfigure(new WindowsRcmSettings(stored), new Answers(), controller, new Elevated());

            // 21115 equals the range end, so the upper bound counts as inside the range.
            configure.SpecifiyNewCurrentUserPort(21115);

            Assert.True(configure.Save());
            Assert.Equal("21115", stored[@"Software\TelriLin\RCM\CurrentUserPort"]);
            Assert.Equal(1, controller.Restarts);
        }

        /// <summary>
        /// Read returns null for a name never written; scope is ignored, so user and machine values
        /// share one dictionary.
        /// </summary>
        private class MemorySettings : Dictionary<string, string>, ISettings
        {
            public string Read(string name, SettingScope scope = SettingScope.Machine) { string value; return TryGetValue(name, out value) ? value : null; }
            public bool Write(string name, string value, SettingScope scope = SettingScope.Machine, string type = "string") { this[name] = value; return true; }
            public bool Delete(string name, SettingScope scope) { return Remove(name); }
        }

        /// <summary>
        /// Records each notice's title and answers yes to every question.
        /// </summary>
        private class Answers : IUserInterface
        {
            public readonly List<string> Notices = new List<string>();
            public void NotifyUser(string message, string title) { Notices.Add(title); }
            public bool AskUser(string message, string title) { return true; }
        }

        private class Controller : IRcmController
        {
            public int Restarts;
            public void HandleSessionChange(int messageParam, ref Timer dnsCheckTimer) { }
            public void RestartService() { Restarts++; }
            public bool HandleDynamicPortAssignment() { return true; }
        }

        /// <summary>
        /// Reports the process as elevated, returns null for a new process and does nothing on exit
        /// or sleep, so no process is launched.
        /// </summary>
        private class Elevated : IProcessHelper
        {
            public IProcess StartNewProcess(ProcessStartInfo startInfo) { return null; }
            public void EnvironmentExit(int resultCode) { }
            public void ThreadSleep(int milliseconds) { }
            public bool IsProcessElevated() { return true; }
        }
    }
}
