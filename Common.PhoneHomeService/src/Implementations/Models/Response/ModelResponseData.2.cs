/*
 * One answer in a response: the update id and status, the identifiers of the instance it concerns,
 * current and offered versions, a message and a file URL. PostponesAllowed is nullable, so it can
 * be left unset.
 */
using Common.PhoneHomeService.Helpers;
using Common.PhoneHomeService.Interfaces.Models.Response;

namespace Common.PhoneHomeService.Implementations.Models.Response
{
    public class ModelResponseData : IResponseData
    {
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
    }
}
