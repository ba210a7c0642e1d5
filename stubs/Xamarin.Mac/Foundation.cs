// Stand-in for Xamarin.Mac's Foundation namespace: the managed side of NSObject, the binding
// attributes, NSString (a UTF-16 string in unmanaged memory), NSBundle (no application bundle
// here: its Info dictionary is empty, its Frameworks folder lies beside the program) and
// NSTask/NSPipe, which start a real process through System.Diagnostics.Process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) : this(name, false) { }
        public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
        public string Name { get; set; }
        public bool IsWrapper { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) : this(selector, ArgumentSemantic.None) { }
        public ExportAttribute(string selector, ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
        public string Selector { get; set; }
        public ArgumentSemantic ArgumentSemantic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class ProtocolAttribute : Attribute
    {
        public string Name { get; set; }
        public Type WrapperType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class ModelAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool Conditional;
    }

    public class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;
    }

    public class NSObject : INativeObject, IDisposable
    {
        private static readonly Dictionary<IntPtr, WeakReference> Objects = new Dictionary<IntPtr, WeakReference>();

        public NSObject() { }
        protected NSObject(NSObjectFlag x) { }
        public NSObject(IntPtr handle) { Register(handle); }

        public IntPtr Handle { get; private set; }

        /// <summary>The receiver for messages to the superclass's implementation: the object itself.</summary>
        public IntPtr SuperHandle { get { return Handle; } }

        protected bool IsDirectBinding { get; set; }

        public virtual IntPtr ClassHandle { get { return IntPtr.Zero; } }

        /// <summary>Takes the handle the native init returned.</summary>
        protected void InitializeHandle(IntPtr handle, string initSelector)
        {
            Register(handle);
        }

        private void Register(IntPtr handle)
        {
            Handle = handle;
            if (handle == IntPtr.Zero)
                return;
            lock (Objects)
                Objects[handle] = new WeakReference(this);
        }

        internal static NSObject Find(IntPtr handle)
        {
            WeakReference found;
            lock (Objects)
                return handle != IntPtr.Zero && Objects.TryGetValue(handle, out found) ? (NSObject)found.Target : null;
        }

        protected void MarkDirty() { }

        public virtual void AwakeFromNib() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (Objects)
                Objects.Remove(Handle);
            Handle = IntPtr.Zero;
        }
    }

    public class NSString : NSObject
    {
        public static IntPtr CreateNative(string str)
        {
            return str == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(str);
        }

        public static void ReleaseNative(IntPtr handle)
        {
            Marshal.FreeHGlobal(handle);
        }

        public static string FromHandle(IntPtr handle)
        {
            return handle == IntPtr.Zero ? null : Marshal.PtrToStringUni(handle);
        }
    }

    public class NSCoder : NSObject { }

    public class NSNotification : NSObject { }

    public class NSNotificationEventArgs : EventArgs
    {
        public NSNotificationEventArgs(NSNotification notification) { Notification = notification; }
        public NSNotification Notification { get; private set; }
    }

    public class NSBundle : NSObject
    {
        public static readonly NSBundle MainBundle = new NSBundle();

        /// <summary>A value of the bundle's Info.plist: none, as the program runs from no application bundle here.</summary>
        public NSObject ObjectForInfoDictionary(string key)
        {
            return null;
        }

        /// <summary>The bundle's Frameworks folder: here the folder Frameworks beside the program.</summary>
        public string PrivateFrameworksPath
        {
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Frameworks"); }
        }
    }

    public class NSData : NSObject { }

    /// <summary>A pipe a task writes to; what the task writes is read off as it comes (no caller keeps it), so the task never waits on a full pipe.</summary>
    public class NSPipe : NSObject
    {
        internal readonly System.Threading.ManualResetEvent Closed = new System.Threading.ManualResetEvent(false);

        public NSPipe() { ReadHandle = new NSFileHandle(this); }

        public NSFileHandle ReadHandle { get; private set; }

        /// <summary>Takes a line the task wrote; null, the end of its output, closes the pipe.</summary>
        internal void Append(string line)
        {
            if (line == null)
                Closed.Set();
        }
    }

    /// <summary>The reading end of a pipe.</summary>
    public class NSFileHandle : NSObject
    {
        private readonly NSPipe _pipe;

        internal NSFileHandle(NSPipe pipe) { _pipe = pipe; }

        /// <summary>Waits until the writer closes the pipe.</summary>
        public NSData ReadDataToEndOfFile()
        {
            _pipe.Closed.WaitOne();
            return new NSData();
        }
    }

    public class NSTask : NSObject
    {
        private Process _process;

        public string LaunchPath { get; set; }
        public string[] Arguments { get; set; }
        public NSObject StandardOutput { get; set; }
        public NSObject StandardError { get; set; }

        /// <summary>Starts LaunchPath with Arguments, each handed on as one argument.</summary>
        public void Launch()
        {
            var output = StandardOutput as NSPipe;
            var error = StandardError as NSPipe;
            var info = new ProcessStartInfo(LaunchPath, string.Join(" ", (Arguments ?? new string[0]).Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = output != null,
                RedirectStandardError = error != null,
            };
            _process = new Process { StartInfo = info };
            _process.OutputDataReceived += (sender, e) => output.Append(e.Data);
            _process.ErrorDataReceived += (sender, e) => error.Append(e.Data);
            _process.Start();
            if (output != null) _process.BeginOutputReadLine();
            if (error != null) _process.BeginErrorReadLine();
        }

        private static string Quote(string argument)
        {
            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public void WaitUntilExit()
        {
            _process.WaitForExit();
        }

        protected override void Dispose(bool disposing)
        {
            if (_process != null) _process.Dispose();
            base.Dispose(disposing);
        }
    }
}
