using Common.PhoneHomeService.Implementations.Utilities;

namespace Common.PhoneHomeService
{
    /// <summary>
    /// This class is an extension for the different classes that will need to 
    /// convert back and forth between Json (string) and javascript object syntax
    /// </summary>
    public static class CustomExtensions
    {
        /// <summary>
        /// Created once and shared by every call to JsonStringToObject.
        /// </summary>
        private static readonly JsonUtilities JsonUtilities = new JsonUtilities();

        /// <summary>
        /// This method takes a json string and converts it 
        /// to the javascript object syntax as specified by the <typeparamref name="T"/> parameter
        /// if the operation fails then null will be returned
        /// </summary>
        /// <typeparam name="T">ModelAuthenticationRequest, or ModelUrlMappingRequest, or ModelContinuityRequest</typeparam>
        /// <param name="json">The string that represents a complete javascript object</param>
        /// <returns>the javascript object, or null</returns>
        public static T JsonStringToObject<T>(this string json)
        {
            // Any type T is accepted. Nothing here limits it to the request types listed above,
            // and the result comes entirely from JsonUtilities.
            return JsonUtilities.StringToObject<T>(json);
        }
    }
}
