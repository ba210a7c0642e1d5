using Foundation;
using ObjCRuntime;
using System;
using System.ComponentModel;
using XamarinWrapper.Bindings;
using ApiDefinition;

namespace XamarinWrapper.Bindings {
	/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/*" />
	[Model]
	[Protocol]
	[Register ("XL2LibraryProtocol", true)]
	public abstract unsafe class XL2LibraryProtocol : NSObject, IXL2LibraryProtocol {

		/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/Constructors/Constructor[@name=&quot;1&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		protected XL2LibraryProtocol () : 
				base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/Constructors/Constructor[@name=&quot;2&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected XL2LibraryProtocol (NSObjectFlag t) : 
				base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/Constructors/Constructor[@name=&quot;3&quot;]/node()" />
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal XL2LibraryProtocol (IntPtr handle) : 
				base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/executeRequest:/Method[@name=&quot;ExecuteRequest(System.String)&quot;]/node()" />
		[Export ("executeRequest:")]
		public abstract string ExecuteRequest (string request);

	}

}
