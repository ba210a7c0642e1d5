/*
 * Makes WCF create service objects as RcmService instances that carry the certificate serial
 * number and port given at construction. As a contract behavior, it installs itself as the
 * dispatch runtime's instance provider in ApplyDispatchBehavior. WCF then calls GetInstance
 * whenever it needs a service object and ReleaseInstance when it is finished with one. The other
 * IContractBehavior members do nothing.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Norneza.Services;


namespace NORNEZA.Services.Implementations
{
    internal class CustomRcmInstanceProvider : IInstanceProvider, IContractBehavior
    {
        private readonly string _certificateSerialNumber;
        private readonly int _port;

        public CustomRcmInstanceProvider(string certificateSerialNumber, int port)
        {
            _port = port;
            _certificateSerialNumber = certificateSerialNumber;
        }
        /// <summary>
        /// The incoming message is ignored, and creation goes through the context-only overload.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return GetInstance(instanceContext);
        }
        public object GetInstance(InstanceContext instanceContext)
        {
            return new RcmService(_certificateSerialNumber, _port);
        }

        /// <summary>
        /// Only instances that implement IDisposable are disposed; any other instance is simply
        /// dropped.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            var disposable = instance as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            // This replaces WCF's default creation, which would use RcmService's parameterless
            // constructor. That constructor fixes the port at 21113 and leaves the serial number
            // unset.
            dispatchRuntime.InstanceProvider = this;
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }
}
