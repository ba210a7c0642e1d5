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
