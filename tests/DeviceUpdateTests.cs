/*
 * Drives the device update programs' classes inside the debug domain that PaymentFixture builds,
 * where the fixture scripts the device's answers. DeviceUpdateRunner derives from
 * MarshalByRefObject and is created in that domain through fixture.Create, so its methods run
 * there and only string arrays come back across the boundary. Ppd2Update runs the silent update
 * with a forms update scheduled and collects its progress and error reports. Monitor runs the
 * update monitor with a CA key update due and reads back the settings it leaves. Each test first
 * scripts the answers with Domain.Respond and then calls one runner method.
 */
using System;
using System.Collections.Generic;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The device update programs' own classes, joined as their Main methods join them, run in the
    /// payment fixture's debug-secure domain: the VirtualDevice answers, and the CA key comes from
    /// the gateway stand-in.
    /// </summary>
    public class DeviceUpdateRunner : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives the remote object an unlimited lease, so the proxy the tests hold
        /// stays valid for the whole class fixture.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// PPD2UpdateDevice's silent update with a forms update scheduled: what it reported, its
        /// result, and whether the forms update is still scheduled. Without a device the pin pad is
        /// the one the (empty) settings name: none.
        /// </summary>
        public string[] Ppd2Update(bool device = true)
        {
            // With device true nothing is injected here; only the no-device test passes false.
            if (!device)
            {
                PinPadDevice2.InjectForUnitTesting(null);
            }
            var requests = new UpdateRequestUtilities();
            // Scheduled an hour ahead so the test can see whether the run unschedules it: the
            // required-update test expects "Forms scheduled False".
            requests.ScheduleUpdate(UpdateType.DeviceForms, DateTime.Now.AddHours(1));
            var reports = new List<string>();
            using (var update = new PPD2UpdateDevice.DeviceUpdate())
            {
                // Progress lines are added unchanged, so asserts can match whole strings such as
                // "Device Update Process - Success".
                update.ReportProgress += reports.Add;
                // Each error becomes one "message | error | showMessage" line with errorMessage
                // left out, so the init-failure test can match "Initializing Device - Failed |
                // Failure | True".
                update.ReportError += (message, error, errorMessage, showMessage) => reports.Add(message + " | " + error + " | " + showMessage);
                // Passing true asks for the silent run; its boolean result is recorded as
                // "RunUpdate True" or "RunUpdate False".
                reports.Add("RunUpdate " + update.RunUpdate(true));
            }
            // The program leaves the device open (its close step is an init) and ends; here the
            // next test needs it closed.
            new PinPadDevice2().Close();
            // Read after the update and the close, so it shows what the run left in the settings.
            reports.Add("Forms scheduled " + requests.ScheduledUpdateExists(UpdateType.DeviceForms));
            return reports.ToArray();
        }

        /// <summary>
        /// DeviceUpdateMonitor with a CA key update due and a forms update an hour ahead: the
        /// settings it leaves (the forms update is unscheduled afterwards).
        /// </summary>
        public string[] Monitor()
        {
            // The utilities and the monitor share these CaKeyFile and settings objects, so the
            // returned lines read what the monitor wrote.
            ICaKeyFile caKeyFile = new CaKeyFile();
            ISettings settings = SettingsAccess.Settings;
            var requests = new UpdateRequestUtilities(caKeyFile, settings);
            // The CA key update was due a minute ago and the forms update is an hour ahead; the
            // test expects the first to be cleared and the second kept.
            requests.ScheduleUpdate(UpdateType.CaKeyFile, DateTime.Now.AddMinutes(-1));
            requests.ScheduleUpdate(UpdateType.DeviceForms, DateTime.Now.AddHours(1));
            // After the monitor runs, the test expects this flag to read "False" and the device
            // version to equal PaymentFixture.CaKeyVersion.
            caKeyFile.SaveSetting("CAKeyFileLoadRequired", "True");
            try
            {
                // StartMonitoring runs synchronously here and has returned before the settings are
                // read.
                new DeviceUpdateMonitor.Monitor(requests, caKeyFile, new PinPadDevice2(), new ProcessUtilities(), settings).StartMonitoring();
                return new[]
                {
                    "CA key scheduled " + requests.ScheduledUpdateExists(UpdateType.CaKeyFile),
                    "Forms scheduled " + requests.ScheduledUpdateExists(UpdateType.DeviceForms),
                    "CAKeyFileLoadRequired " + caKeyFile.LoadSetting("CAKeyFileLoadRequired"),
                    "CaKeyFileVersionOnDevice " + caKeyFile.LoadSetting("CaKeyFileVersionOnDevice")
                };
            }
            finally
            {
                // In finally, so no later test finds the forms update scheduled, whether or not
                // the monitor threw.
                requests.UnScheduleUpdate(UpdateType.DeviceForms);
            }
        }
    }

    public class DeviceUpdateTests : IClassFixture<PaymentFixture>
    {
        private const string Features = "DeviceUpdate EmvConfigureDevice PP_F_SCA_SUPPRESS_UI";
        private readonly PaymentFixture _fixture;
        private readonly DeviceUpdateRunner _runner;

        public DeviceUpdateTests(PaymentFixture fixture)
        {
            _fixture = fixture;
            // The runner lives in the fixture's domain, so calls on _runner cross into it.
            _runner = fixture.Create<DeviceUpdateRunner>();
        }

        /// <summary>
        /// Builds a CheckForDeviceUpdate answer from the two flags (bool concatenation gives "True"
        /// or "False") followed by a DeviceUpdate answer whose code defaults to Success. For
        /// example, Check(false, true) gives UpdateAvailable False and UpdateRequired True, which
        /// the update reports as "Downgrade Required".
        /// </summary>
        private static string Check(bool available, bool required, string update = "Success")
        {
            return "<Response MethodName=\"CheckForDeviceUpdate\" Sequence=\"All\"><ResponseCode>Success</ResponseCode><MethodSpecificData>"
                   + "<UpdateAvailable>" + available + "</UpdateAvailable><UpdateRequired>" + required + "</UpdateRequired></MethodSpecificData></Response>"
                   + "<Response MethodName=\"DeviceUpdate\" Sequence=\"All\"><ResponseCode>" + update + "</ResponseCode></Response>";
        }

        [Fact]
        public void Ppd2UpdateAppliesAnAvailableRequiredUpdateAndUnschedulesThePrompts()
        {
            _fixture.Domain.Respond(Features, Check(true, true));

            var reports = _runner.Ppd2Update();

            Assert.Contains("Checking Device For Update - Success - Update Required", reports);
            Assert.Contains("Device Update Process - Success", reports);
            Assert.Contains("Closing Connection to Device - Success", reports);
            Assert.Contains("RunUpdate True", reports);
            Assert.Contains("Forms scheduled False", reports);
        }

        [Fact]
        public void Ppd2UpdateAppliesAnAvailableUpdateThatIsNotRequired()
        {
            // The update is available but not required, and the DeviceUpdate step answers Failure;
            // the update is still attempted and reports the failure.
            _fixture.Domain.Respond(Features, Check(true, false, "Failure"));

            var reports = _runner.Ppd2Update();

            Assert.Contains("Checking Device For Update - Success - Update Available", reports);
            Assert.Contains(reports, report => report.StartsWith("Device Update Process - Failure"));
        }

        [Fact]
        public void Ppd2UpdateSkipsARequiredUpdateWhenNoneIsAvailable()
        {
            // Required but not available is reported as a downgrade: the update step never starts,
            // yet the run returns true.
            _fixture.Domain.Respond(Features, Check(false, true));

            var reports = _runner.Ppd2Update();

            Assert.Contains("Checking Device For Update - Success - Downgrade Required", reports);
            Assert.DoesNotContain("Device Update Process - Starting", reports);
            Assert.Contains("RunUpdate True", reports);
        }

        [Fact]
        public void Ppd2UpdateReportsADeviceThatFailsToInitialiseAndChecksNothing()
        {
            // The appended Init answer of Failure makes initialisation fail, so no update check
            // follows and the run returns false.
            _fixture.Domain.Respond(Features, Check(true, true) + "<Response MethodName=\"Init\" Sequence=\"All\"><ResponseCode>Failure</ResponseCode></Response>");

            var reports = _runner.Ppd2Update();

            Assert.Contains("Initializing Device - Failed | Failure | True", reports);
            Assert.DoesNotContain("Checking Device For Update", reports);
            Assert.Contains("RunUpdate False", reports);
        }

        [Fact]
        public void Ppd2UpdateWithNoPinPadConfiguredChecksNothingAndReportsNoFailure()
        {
            _fixture.Domain.Respond(Features, Check(true, true));

            var reports = _runner.Ppd2Update(false);

            Assert.Contains("Initializing Device - No Device Configured", reports);
            Assert.DoesNotContain(reports, report => report.Contains("Failed") || report.StartsWith("Checking Device For Update"));
            Assert.Contains("RunUpdate True", reports);
        }

        [Fact]
        public void MonitorLoadsTheDueCaKeyAndLeavesTheFormsUpdateThatIsNotDue()
        {
            // The EmvConfigureDevice answer lets the CA key load complete, after which the load
            // flag reads False and the fixture's version is recorded.
            _fixture.Domain.Respond(Features, Check(false, false)
                + "<Response MethodName=\"EmvConfigureDevice\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response>");

            Assert.Equal(new[]
            {
                "CA key scheduled False",
                "Forms scheduled True",
                "CAKeyFileLoadRequired False",
                "CaKeyFileVersionOnDevice " + PaymentFixture.CaKeyVersion
            }, _runner.Monitor());
        }
    }
}
