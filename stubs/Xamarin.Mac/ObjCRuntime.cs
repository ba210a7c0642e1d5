// Stand-in for Xamarin.Mac's ObjCRuntime namespace (the bridge to the Objective-C runtime of
// macOS). There is no Objective-C runtime here: selectors are names registered in this process,
// no Objective-C class is loaded (a class handle is nil), and dlopen is the C library's.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    public enum ArgumentSemantic
    {
        None = -1,
        Assign = 0,
    }

    public static class Selector
    {
        private static readonly Dictionary<string, IntPtr> Registered = new Dictionary<string, IntPtr>();

        /// <summary>The handle of a selector name, the same for one name throughout the process (sel_registerName).</summary>
        public static IntPtr GetHandle(string name)
        {
            lock (Registered)
            {
                IntPtr handle;
                if (!Registered.TryGetValue(name, out handle))
                    Registered.Add(name, handle = new IntPtr(Registered.Count + 1));
                return handle;
            }
        }
    }

    public static class Class
    {
        /// <summary>The Objective-C class of this name (objc_getClass): nil, as no native class is loaded here.</summary>
        public static IntPtr GetHandle(string name)
        {
            return IntPtr.Zero;
        }
    }

    public static class Runtime
    {
        /// <summary>The managed object for a native handle: null for nil, else the object made with that handle.</summary>
        public static NSObject GetNSObject(IntPtr ptr)
        {
            return NSObject.Find(ptr);
        }
    }

    /// <summary>Base of the generated wrappers of native objects that implement a protocol.</summary>
    public abstract class BaseWrapper : NSObject
    {
        protected BaseWrapper(IntPtr handle, bool owns) : base(handle)
        {
        }
    }

    public static class Dlfcn
    {
        [DllImport("libdl.so.2")]
        public static extern IntPtr dlopen(string path, int mode);

        [DllImport("libdl.so.2")]
        public static extern int dlclose(IntPtr handle);
    }
}
