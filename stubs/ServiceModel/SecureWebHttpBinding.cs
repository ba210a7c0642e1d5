// Stands in for: .NET Framework's own handling of <webHttpBinding> with <security mode="Transport">
// in a configuration file. Mono's WebHttpBinding chooses its transport when it is created, before
// the configuration is applied, so a configured Transport mode still listens on plain HTTP and an
// https base address fails ("Requested listen uri scheme must be http"). RCM.exe.config puts this
// collection element in place of "webHttpBinding"; the binding it makes uses HTTPS whenever its
// security mode is Transport, as .NET does. Under .NET it changes nothing.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Stubs.ServiceModel
{
    public class SecureWebHttpBinding : WebHttpBinding
    {
        public override BindingElementCollection CreateBindingElements()
        {
            var elements = base.CreateBindingElements();
            var http = elements.Find<HttpTransportBindingElement>();
            if (Security.Mode != WebHttpSecurityMode.Transport || http == null || http is HttpsTransportBindingElement)
            {
                return elements;
            }

            elements.Remove(http);
            elements.Add(new HttpsTransportBindingElement
            {
                ManualAddressing = http.ManualAddressing,
                MaxBufferPoolSize = http.MaxBufferPoolSize,
                MaxBufferSize = http.MaxBufferSize,
                MaxReceivedMessageSize = http.MaxReceivedMessageSize,
                TransferMode = http.TransferMode,
                HostNameComparisonMode = http.HostNameComparisonMode,
                AllowCookies = http.AllowCookies,
                AuthenticationScheme = http.AuthenticationScheme
            });
            return elements;
        }
    }

    /// <summary>
    /// The "webHttpBinding" configuration section, making SecureWebHttpBinding.
    /// </summary>
    public class SecureWebHttpBindingCollectionElement : StandardBindingCollectionElement<SecureWebHttpBinding, WebHttpBindingElement>
    {
    }
}
