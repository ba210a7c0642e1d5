/*
 * Request data naming the client's integration software and its version as plain settable strings.
 */
namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    using Interfaces.Models.Request.Base;

    public class ModelIntegrationInformation : IIntegrationInformation

    {

        public string IntegrationSoftware { get; set; }



        public string Version { get; set; }

    }

}
