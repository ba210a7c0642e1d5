using Foundation;
using ObjCRuntime;
using System;
using ApiDefinition;

namespace XamarinWrapper.Bindings {
	/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/executeRequest:/node()" />
	internal sealed class XL2LibraryProtocolWrapper : BaseWrapper, IXL2LibraryProtocol {
		/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/Constructors/Constructor[@name=&quot;1&quot;]/node()" />
		public XL2LibraryProtocolWrapper (IntPtr handle) : 
				base (handle, false)
		{
		}

		[Preserve (Conditional=true)]
		public XL2LibraryProtocolWrapper (IntPtr handle, bool owns) : 
				base (handle, owns)
		{
		}

		/// <include file="Documentation/Bindings.xml" path="//typesTypeProtocolCategory[@name=&quot;XL2LibraryProtocol&quot;]/executeRequest:/Method[@name=&quot;ExecuteRequest(System.String)&quot;]/node()" />
		[Export ("executeRequest:")]
		unsafe public string ExecuteRequest (string request)
		{
			if (request == null)
				throw new ArgumentNullException ("request");

			var _nsstring_request = NSString.CreateNative (request);

			var __ret = NSString.FromHandle (Messaging.IntPtr_objc_msgSend_IntPtr (base.Handle, Selector.GetHandle ("executeRequest:"), _nsstring_request));

			NSString.ReleaseNative (_nsstring_request);

			return __ret;
		}
	}

}
