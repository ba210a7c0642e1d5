/*
 * Converts between JSON text and typed objects with Newtonsoft.Json, reading and writing enums as
 * their names. Reading never throws: blank or unparsable input yields the default value of T,
 * which is null for reference types. Writing returns null for a null object.
 */
using System;
using Common.PhoneHomeService.Interfaces.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.PhoneHomeService.Implementations.Utilities
{
    internal class JsonUtilities : IJsonUtilities
    {
        public T StringToObject<T>(string requestData)
        {
            if (string.IsNullOrWhiteSpace(requestData))
                return default(T);

            try
            {
                // With TypeNameHandling.None, the input text cannot choose which runtime type gets
                // created; only T and its declared member types are built.
                var returnData = JsonConvert.DeserializeObject<T>(requestData, new JsonSerializerSettings
                {
                    Converters = new JsonConverter[] { new StringEnumConverter { } },
                    TypeNameHandling = TypeNameHandling.None
                });

                return returnData;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public string ObjectToJson<T>(T objectData)
        {
            if (objectData == null)
                return null;

            // The output is indented, and with TypeNameHandling.Auto a type name is written only
            // where an object's runtime type differs from its declared type.
            return JsonConvert.SerializeObject(objectData, Formatting.Indented,
                new JsonSerializerSettings
                {
                    Converters = new JsonConverter[] { new StringEnumConverter { } },
                    TypeNameHandling = TypeNameHandling.Auto
                });
        }
    }
}
