/*
 * Hosts a WCF service and attaches a CustomRcmInstanceProvider to each contract the service
 * implements, so service objects are built with the given certificate serial number and port. A
 * null serial number is replaced by an empty string first.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace NORNEZA.Services.Implementations
{
    internal class CustomRcmServiceHost : ServiceHost
    {
        public CustomRcmServiceHost(string certificateSerialNumber, int port, Type serviceType, params Uri[] baseAddress)
            : base(serviceType, baseAddress)
        {
            if (certificateSerialNumber == null)
            {
                certificateSerialNumber = "";
            }

            foreach (var contractDescription in ImplementedContracts.Values)
            {
                contractDescription.Behaviors.Add(new CustomRcmInstanceProvider(certificateSerialNumber, port));
            }
        }
    }
}
