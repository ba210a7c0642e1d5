/*
 * Starts the Windows Forms host. It hooks unhandled-exception reporting, loads the container
 * bindings, resolves the services and wires them into the main form, then allows one running copy
 * per Windows session through a named mutex before entering the message loop. The controller
 * receives its collaborators as named constructor arguments, while the form receives them
 * directly. The form and its window handle are created before the single-instance check, so a
 * second copy builds them before it shows the error and exits.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using NORNEZA.Services.Host;
using NORNEZA.Services.Host.Interfaces;
using NORNEZA.Services.Host.Helpers;
using NORNEZA.Services.Interfaces;
using Common.Utilities;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Settings;
using System.Net.NetworkInformation;
using System.Threading;
using System.Diagnostics;
using Common.Utilities.Utilities;
using Common.Utilities.Helper;

namespace Norneza.Services.Host
{
    /// <summary>
    /// Entry point of the program
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Type names handed to UnhandledExceptionHelper each time the AppDomain-level handler
        /// runs.
        /// </summary>
        private static readonly string[] KnownExceptions = new[]
                                                               {
                                                                   "System.IO.Ports.SerialStream", 
                                                               };

        [STAThread]
        private static void Main()
        {
            // Must be called before any control is created. With CatchException, exceptions on the
            // UI thread are handled by Windows Forms and do not reach the AppDomain handler
            // registered next.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            NORNEZA.Services.Host.DependencyGraph.Load();

            var settingsConstructor = new ConstructorArguments();
            settingsConstructor.Parameters.Add("settings", SettingsAccess.Settings);

            var controllerConstructor = new ConstructorArguments();
            // The service host is bound as a singleton, so the controller built from these
            // arguments and the form below share one instance.
            controllerConstructor.Parameters.Add("rcmServiceHost", (Container.Get<IRcmServiceHost>()));
            controllerConstructor.Parameters.Add("rcmSettings", (Container.Get<IRcmSettings>(settingsConstructor)));
            controllerConstructor.Parameters.Add("communications", (Container.Get<IPrebuiltTransactions>()));
            controllerConstructor.Parameters.Add("portUtilities", (Container.Get<IPortUtilities>()));

            var mainForm = new HostForm(
                Container.Get<IRcmSettings>(settingsConstructor),
                Container.Get<IUserInterface>(),
                Container.Get<IRcmServiceHost>(),
                Container.Get<IRcmController>(controllerConstructor),
                Container.Get<IPrebuiltTransactions>(),
                Container.Get<IProcessHelper>(),
                SettingsAccess.SettingsConfiguration,
                Container.Get<IDeviceUpdateAppStarter>());

            // Reading Handle forces the form's window to be created now, before Application.Run.
            WinFormHandleTracker.SetWindowHandle(mainForm.Handle);
            var createNewInstance = true;

            // The session id in the name gives one instance per logged-on session. Without a
            // Global\ prefix the name lives in that session's namespace, so copies in other
            // sessions do not collide.
            var globalMutexName = string.Format("APP={0}; SID={1}", Assembly.GetExecutingAssembly().GetName().Name, Process.GetCurrentProcess().SessionId);
            // createNewInstance comes back false when a mutex with this name already exists; only
            // in the true case does this process hold the initial ownership it requested.
            var globalMutex = new Mutex(true, globalMutexName, out createNewInstance);

            if (createNewInstance == false)
            {
                MessageBox.Show(@"RCM instance is already running. Only one instance of RCM is allowed at a time.",
                                @"RCM Start", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Application.Run(mainForm);    

            // Keeps the mutex, and so the single-instance claim, alive until the form closes.
            GC.KeepAlive(globalMutex);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            using (var helper = new UnhandledExceptionHelper(KnownExceptions))
            {
                helper.CurrentDomainUnhandledException((Exception)e.ExceptionObject, "RCM.exe", "RCM");
            }
        }
    }
}
