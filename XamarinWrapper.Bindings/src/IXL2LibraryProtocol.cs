using Foundation;
using ObjCRuntime;
using System;

namespace XamarinWrapper.Bindings
{	
	// @protocol XL2LibraryProtocol
	[Protocol (Name = "XL2LibraryProtocol", WrapperType = typeof (XL2LibraryProtocolWrapper))]
	public interface IXL2LibraryProtocol : INativeObject, IDisposable
	{
		// @required -(NSString * _Nonnull)executeRequest:(NSString * _Nonnull)request;
		[Export ("executeRequest:")]
		[Preserve (Conditional = true)]
		string ExecuteRequest (string request);
	}
}
