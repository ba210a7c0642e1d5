namespace Common.PhoneHomeService.Interfaces.Utilities
{
    /// <summary>
    /// Converts json string into object
    /// </summary>
    public interface IJsonUtilities
    {
        /// <summary>
        /// Strings to object.
        /// </summary>
        /// <param name="requestData">The request data.</param>
        T StringToObject<T>(string requestData);
        
        /// <summary>
        /// Objects to JSON.
        /// </summary>
        /// <param name="objectData">The object data.</param>
        string ObjectToJson<T>(T objectData);
    }
}
