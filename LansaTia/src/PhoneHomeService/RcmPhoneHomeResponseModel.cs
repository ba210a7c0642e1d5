/*
 * Shapes the JSON reply of the phone-home service for Newtonsoft deserialization: a list of
 * response entries, each with a status, version details and a file location.
 */
using System.Collections.Generic;

namespace LansaTia.PhoneHomeService
{
    internal class RcmPhoneHomeResponseModel
    {
        #region properties
        /// <summary>
        /// RcmPhoneHome reads only the first entry's ResponseStatus and FileUrl.
        /// </summary>
        public List<IResponseData> Responses;
        #endregion
    }

    internal class IResponseData
    {
        #region properties
        public int UpdateId { get; set; }
        public PhoneHomeResponseStatus ResponseStatus { get; set; }
        public string InstanceType { get; set; }
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string Id4 { get; set; }
        public string CurrentVersion { get; set; }
        public string UpdateVersion { get; set; }
        public string Message { get; set; }
        public string FileUrl { get; set; }
        public int? PostponesAllowed { get; set; }
        #endregion
    }
}
