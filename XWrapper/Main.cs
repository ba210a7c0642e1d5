/*
 * Starts an AppKit app whose delegate, once launched, loads a private framework from the bundle,
 * hands the service a ProtocolImpl and starts it. ProtocolImpl answers string requests: two
 * keywords show an about box or open a help file, and any other request runs an external
 * executable with the request and a result-file path. It then returns what that child wrote to the
 * file. The result file sits at one fixed path in the common application folder; the child writes
 * it, and this code reads it and then deletes it. Before the system sleeps, a fixed close request
 * goes through the same path.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using System.Diagnostics;
using System.Text;
using ObjCRuntime;
using XamarinWrapper.Bindings;
using Common.Utilities.Utilities;

namespace XWrapper
{
    static class MainClass
    {
        private static void Main(string[] args)
        {
            // Init comes before SharedApplication is used. Run blocks in the event loop, and
            // DidFinishLaunching is called from inside that loop.
            NSApplication.Init();
            NSApplication application = NSApplication.SharedApplication;
            application.Delegate = new AppDelegate();
            application.Run();
        }
    }

    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public AppDelegate()
        {
        }
        public override void DidFinishLaunching(NSNotification notification)
        {
            // Load library from bundle
            string libraryPath = Path.Combine(NSBundle.MainBundle.PrivateFrameworksPath, "RCMService.framework/RCMService");
            // The handle is kept only so the library can be closed if the service fails to start.
            IntPtr descriptor = Dlfcn.dlopen(libraryPath, 0);
            if (descriptor == IntPtr.Zero) {
                Console.Error.WriteLine("Unable to load the dynamic library.");
                NSApplication.SharedApplication.Terminate(this);
            }

            // Publish concrete implementation of the protocol
            RCMServiceHelper.initializeRCMService(new ProtocolImpl());

            // Start the service.
            int result = RCMServiceHelper.Start();
            // Any nonzero Start result counts as failure, so the library is closed and the app
            // quits.
            if (result != 0) {
                Dlfcn.dlclose(descriptor);
                NSApplication.SharedApplication.Terminate(this);
            }
        }
    }

    public class ProtocolImpl : XL2LibraryProtocol
    {
        private const string PpdCloseRequest = "/TRANSACTIONTYPE:PPDCLOSE";
        public ProtocolImpl() : base() {
            // When the workspace is about to sleep, the close request is sent through
            // ExecuteRequest, the same path the service uses, and its result is ignored.
            NSWorkspace.Notifications.ObserveWillSleep((sender, e) => {
                ExecuteRequest(PpdCloseRequest);
            });
        }

        public ProtocolImpl(IntPtr handle) : base(handle) {}
        
        /// <summary>
        /// Returns an empty string for empty input and for the two keywords. It returns error text
        /// when the executable is missing or an exception is thrown. Otherwise it returns the
        /// result file's contents, or an empty string if the child wrote no file.
        /// </summary>
        public override string ExecuteRequest(string request) 
        {   
            if (string.IsNullOrEmpty(request)) {
                return string.Empty;
            }

            if(request == "SHOWABOUT") {
                this.ShowAboutInfo();

                return string.Empty;
            }

            if(request == "SHOWHELP") {
                this.ShowHelp();

                return string.Empty;
            }

            string executerPath = GetExecuterPath();
            // Every request uses this same path, so a file left over from one request could be
            // read by the next one.
            string resultFilePath = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "ResultTemp.text");

            if(!File.Exists(executerPath)) {
                return "Could not execute RCM Request, missing files";
            }

            string result = string.Empty;
            try {
                NSPipe outputPipe  = new NSPipe();
                NSPipe errorPipe = new NSPipe();
                NSTask task = new NSTask ();
                task.LaunchPath = executerPath;
                task.Arguments = new []{ request, resultFilePath };
                task.StandardOutput = outputPipe;
                task.StandardError = errorPipe;
                task.Launch();
                // Stderr is drained on another task while stdout is read here, so a full pipe
                // can't block the child. Both pipes are emptied before WaitUntilExit, and their
                // data is thrown away.
                var errorRead = System.Threading.Tasks.Task.Run(() => errorPipe.ReadHandle.ReadDataToEndOfFile());
                outputPipe.ReadHandle.ReadDataToEndOfFile();
                errorRead.Wait();
                task.WaitUntilExit();
                task.Dispose ();

                if(File.Exists(resultFilePath)) {
                    using (StreamReader sr = new StreamReader(resultFilePath))
                    {
                        result = sr.ReadToEnd();
                    }
                    // Deleting the file after reading it keeps a later request from reading old
                    // output.
                    File.Delete(resultFilePath);
                }
            }
            catch (Exception ex) {

                // The exception message is returned as the response instead of being thrown.
                return ex.Message;
            }

            return result;
        }

        static string GetExecuterPath()
        {
            string executerPath = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(),
                "XpressLink2", "DorvaTia.app", "Contents/MacOS/DorvaTia");

            return executerPath;
        }

        void ShowAboutInfo() {

            string versionFolder;

            // The first line of VersionInfo.cfg, trimmed, names the version folder, so " 2.3 "
            // gives XpressLink2/2.3. An empty file falls back to the 1.0 folder.
            using (StreamReader sr = new StreamReader(Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(),
                                        "XpressLink2", "VersionInfo.cfg"))) {
                
                string versionLine = sr.ReadLine();
                if(versionLine == null) {
                    versionFolder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(),
                        "XpressLink2", "1.0");
                }
                else {
                    versionFolder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(),
                        "XpressLink2", versionLine.Trim());
                }
            }

            object version = Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString");
            System.Text.StringBuilder aboutMessage = new StringBuilder();
            aboutMessage.AppendLine("Installed RCM File Versions:");
            aboutMessage.AppendLine();
			
			string type = string.Empty;
			type = "W";
			
			// With a short version of 3.1, this line reads "3.1-44W".
			aboutMessage.AppendLine("RCM.app:\t\t\t" + string.Format("{0}-{1}{2}", version, Constants.BuildNumber, type));
            aboutMessage.AppendLine("XpressLink2.dll:\t\t" + new FileUtilities().GetFileVersionInfo(Path.Combine(versionFolder, "Xpresslink2.dll")));
            aboutMessage.AppendLine("PinPadDevice2.dll:\t" + new FileUtilities().GetFileVersionInfo(Path.Combine(versionFolder, "PinPadDevice2.dll")));

            CrossPlatformUtilities.Utility.GenerateMessageBox(aboutMessage.ToString(), "RCM File Versions",
                CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);

            return;

        }
        void ShowHelp() {
            try{
                // The relative file name is resolved against the current working directory, and
                // any failure to open it is ignored.
                string path = Path.GetFullPath("TelriLin RCM for OS X Help v1.0.pdf");
                System.Diagnostics.Process.Start(path);
            }
            catch(Exception) {
                return;
            }
            return;
        }
    }

    static class Constants {
        /// <summary>
        /// Appended after the bundle's short version in the about text.
        /// </summary>
        internal static int BuildNumber = 44;
    }
    #pragma warning restore 618
}
