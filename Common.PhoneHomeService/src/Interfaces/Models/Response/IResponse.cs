namespace Common.PhoneHomeService.Interfaces.Models.Response
{
    using System.Collections.Generic;

    /// <summary>
    /// A base interface for the Response of Phone Home
    /// </summary>
    public interface IResponse
    {
        /// <summary>
        /// List of responses to request to phone home API
        /// </summary>
        List<IResponseData> Responses { get; set; }

        /// <summary>
        /// Sends the entire object to a json string
        /// </summary>
        /// <returns>A string representing the json for this object</returns>
        string GetJsonString();
    }
}
