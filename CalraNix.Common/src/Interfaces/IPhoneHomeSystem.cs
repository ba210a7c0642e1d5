/*
 * Declares a disposable sender that posts a list of phone-home data to an endpoint and returns the
 * response model.
 */
using System;
using System.Collections.Generic;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Models.Utility;

namespace CalraNix.Common.Interfaces
{
    internal interface IPhoneHomeSystem : IDisposable
    {
        ModelResponse SendPhoneHomeToEndPoint(List<ModelPhoneHomeData> installedApplications);
    }
}
