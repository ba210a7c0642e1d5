/*
 * Declares a test for whether a phone-home response carries an EzUpdate push, and a handler for
 * that push.
 */
using Common.PhoneHomeService.Interfaces.Models.Response;
using CalraNix.Common.Helper;

namespace CalraNix.Common.EzUpdate
{
    interface IEzUpdateHelper
    {
        bool IsEzUpdatePush(IResponseData response);
        void HandleEzUpdatePush(IResponseData response);
    }
}
