/*
 * Adds a string extension that turns JSON text into an object of a chosen type by passing it to a
 * JsonUtilities instance.
 */
namespace Common.PhoneHomeService
{
    using System.Data.Entity;
    using Common.PhoneHomeService.Implementations.Models.Response;
    using Common.PhoneHomeService.Implementations.Utilities;
    using Common.PhoneHomeService.Interfaces.Utilities;
    using Interfaces.Models.Response;

    public static class CustomExtensions
    {
        /// <summary>
        /// Created once with the class and reused by every call.
        /// </summary>
        private static readonly JsonUtilities _jsonUtilities = new JsonUtilities();

        public static T JsonStringToObject<T>(this string json) => _jsonUtilities.StringToObject<T>(json);
    }
}
