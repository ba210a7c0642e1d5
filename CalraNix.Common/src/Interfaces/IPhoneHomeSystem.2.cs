/*
 * Internal disposable contract that sends a list of phone-home data to an endpoint and returns a
 * ModelResponse.
 */
using System;
using System.Collections.Generic;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.Utilities.PhoneHome.Models;


namespace CalraNix.Common.Interfaces
{
    internal interface IPhoneHomeSystem : IDisposable
    {
        ModelResponse SendPhoneHomeToEndPoint(List<ModelPhoneHomeData> installedApplications);
    }
}
