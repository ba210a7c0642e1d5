using ObjCRuntime;
using System;
using System.ComponentModel;
using Foundation;
using XamarinWrapper.Bindings;
using ApiDefinition;

namespace XamarinWrapper.Bindings {
	/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/*" />
	[Register ("RCMServiceHelper", true)]
	public unsafe class RCMServiceHelper : NSObject {
		private const string selInitializeRCMService_ = "initializeRCMService:";
		private const string selStart = "start";
		private const string selStop = "stop";
		private static readonly IntPtr selInitializeRCMService_Handle = Selector.GetHandle ("initializeRCMService:");
		private static readonly IntPtr selStartHandle = Selector.GetHandle ("start");
		private static readonly IntPtr selStopHandle = Selector.GetHandle ("stop");
		private static readonly IntPtr class_ptr = Class.GetHandle ("RCMServiceHelper");

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/Constructors/Constructor[@name=&quot;1&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public RCMServiceHelper () : 
				base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/Constructors/Constructor[@name=&quot;2&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected RCMServiceHelper (NSObjectFlag t) : 
				base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/Constructors/Constructor[@name=&quot;3&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal RCMServiceHelper (IntPtr handle) : 
				base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/ClassHandle/node()" />
		public override IntPtr ClassHandle { get { return class_ptr; } }

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/initializeRCMService:/Method[@name=&quot;initializeRCMService(XamarinWrapper.Bindings.IXL2LibraryProtocol)&quot;]/node()" />
		[Export ("initializeRCMService:")]
		public static void initializeRCMService (IXL2LibraryProtocol d) {
			if (d == null)
				throw new ArgumentNullException ("d");
			Messaging.void_objc_msgSend_IntPtr (class_ptr, selInitializeRCMService_Handle, d.Handle);
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/start/Method[@name=&quot;Start&quot;]/node()" />
		[Export ("start")]
		public static int Start () {
			return Messaging.int_objc_msgSend (class_ptr, selStartHandle);
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMServiceHelper&quot;]/stop/Method[@name=&quot;Stop&quot;]/node()" />
		[Export ("stop")]
		public static int Stop () {
			return Messaging.int_objc_msgSend (class_ptr, selStopHandle);
		}
	}
}
