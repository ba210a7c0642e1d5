using ObjCRuntime;
using System;
using System.ComponentModel;
using Foundation;
using XamarinWrapper.Bindings;
using ApiDefinition;

namespace XamarinWrapper.Bindings {
	/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/*" />
	[Register ("RCMService", true)]
	public unsafe class RCMService : NSObject {
		private const string selDelegate = "delegate";
		private const string selSetDelegate_ = "setDelegate:";
		private const string selStart = "start";
		private const string selStop = "stop";
		private static readonly IntPtr selDelegateHandle = Selector.GetHandle ("delegate");
		private static readonly IntPtr selSetDelegate_Handle = Selector.GetHandle ("setDelegate:");
		private static readonly IntPtr selStartHandle = Selector.GetHandle ("start");
		private static readonly IntPtr selStopHandle = Selector.GetHandle ("stop");
		private static readonly IntPtr class_ptr = Class.GetHandle ("RCMService");

		object __mt_WeakDelegate_var;
		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/Constructors/Constructor[@name=&quot;1&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public RCMService () : 
				base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/Constructors/Constructor[@name=&quot;2&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected RCMService (NSObjectFlag t) : 
				base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/Constructors/Constructor[@name=&quot;3&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal RCMService (IntPtr handle) : 
				base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/ClassHandle/node()" />
		public override IntPtr ClassHandle { get { return class_ptr; } }

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/start/Method[@name=&quot;Start&quot;]/node()" />
		[Export ("start")]
		public virtual bool Start () {
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend (this.Handle, selStartHandle);
			} else {
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selStartHandle);
			}
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/stop/Method[@name=&quot;Stop&quot;]/node()" />
		[Export ("stop")]
		public virtual void Stop () {
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStopHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStopHandle);
			}
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/delegate/Property[@name=&quot;Delegate&quot;]/node()" />
		public XL2LibraryProtocol Delegate {
			get { return WeakDelegate as XL2LibraryProtocol; }
			set { this.WeakDelegate = value; }
		}

		/// <include file="Documentation/Bindings.xml" path="//Type[@FullName=&quot;RCMService&quot;]/delegate/Property[@name=&quot;WeakDelegate&quot;]/node()" />
		public virtual NSObject WeakDelegate {
			[Export ("delegate", ArgumentSemantic.Assign)]
			get {
				NSObject ret;
				if (IsDirectBinding) {
					ret = Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selDelegateHandle));
				} else {
					ret = Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDelegateHandle));
				}
				MarkDirty ();
				__mt_WeakDelegate_var = ret;
				return ret;
			}
			[Export ("setDelegate:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDelegate_Handle, value == null ? IntPtr.Zero : value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDelegate_Handle, value == null ? IntPtr.Zero : value.Handle);
				}
				MarkDirty ();
				__mt_WeakDelegate_var = value;
			}
		}

		protected override void Dispose (bool disposing) {
			base.Dispose (disposing);
			if (Handle == IntPtr.Zero) {
				__mt_WeakDelegate_var = null;
			}
		}
	}
}
