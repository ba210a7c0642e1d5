/*
 * Describes the answer for one instance: the chosen update and status, the instance's type and
 * identifiers, current and update versions, message, download location and an optional
 * postponement count.
 */
namespace Common.PhoneHomeService.Interfaces.Models.Response
{
    using Common.PhoneHomeService.Helpers;

    public interface IResponseData
    {
        int UpdateId { get; set; }
        PhoneHomeResponseStatus ResponseStatus { get; set; }
        string InstanceType { get; set; }
        string Id1 { get; set; }
        string Id2 { get; set; }
        string Id3 { get; set; }
        string Id4 { get; set; }
        string CurrentVersion { get; set; }
        string UpdateVersion { get; set; }
        string Message { get; set; }
        string FileUrl { get; set; }
        int? PostponesAllowed { get; set; }
    }
}
