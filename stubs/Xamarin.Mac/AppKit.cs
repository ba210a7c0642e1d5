// Stand-in for Xamarin.Mac's AppKit namespace (the macOS application and window framework).
// Nothing is shown: the application runs its delegate's launch and then waits until it is
// terminated; this process is the only application known, so it is the frontmost one; no sleep
// notification comes; windows load from no nib.
using System;
using System.Threading;
using Foundation;

namespace AppKit
{
    [Flags]
    public enum NSApplicationActivationOptions : ulong
    {
        ActivateIgnoringOtherApps = 2,
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
    }

    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; private set; }

        public static void Init()
        {
            if (SharedApplication == null)
                SharedApplication = new NSApplication();
        }

        public NSApplicationDelegate Delegate { get; set; }

        /// <summary>Launches (the delegate's DidFinishLaunching), then runs until Terminate.</summary>
        public void Run()
        {
            if (Delegate != null)
                Delegate.DidFinishLaunching(new NSNotification());
            Thread.Sleep(Timeout.Infinite);
        }

        public void Terminate(NSObject sender)
        {
            Environment.Exit(0);
        }

        public void ActivateIgnoringOtherApps(bool flag) { }
    }

    public class NSRunningApplication : NSObject
    {
        public static readonly NSRunningApplication CurrentApplication = new NSRunningApplication();

        public bool Activate(NSApplicationActivationOptions options)
        {
            return true;
        }
    }

    public class NSWorkspace : NSObject
    {
        public static readonly NSWorkspace SharedWorkspace = new NSWorkspace();

        public NSRunningApplication FrontmostApplication
        {
            get { return NSRunningApplication.CurrentApplication; }
        }

        public static class Notifications
        {
            /// <summary>Observes the machine going to sleep; no such notification comes here.</summary>
            public static NSObject ObserveWillSleep(EventHandler<NSNotificationEventArgs> handler)
            {
                return new NSObject();
            }
        }
    }

    public class NSWindow : NSObject
    {
        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindow(NSCoder coder) : base(NSObjectFlag.Empty) { }
    }

    public class NSWindowController : NSObject
    {
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(NSObjectFlag.Empty) { }
        public NSWindowController(string windowNibName) : base(NSObjectFlag.Empty) { }

        /// <summary>The window loaded from the nib: none, as there are no nib files here.</summary>
        public NSWindow Window
        {
            get { return null; }
        }
    }
}
