/*
 * Converts between JSON and objects with Newtonsoft.Json, writing and reading enums as their
 * names.
 */
using Common.Utilities.CommonInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Common.Utilities.CommonImplementations
{
    internal class JsonUtilities : IJsonUtilities
    {
        public T StringToObject<T>(string requestData)
        {
            // Blank input and any parse failure both yield default(T), which is null for reference
            // types, so callers cannot tell them apart.
            if (string.IsNullOrWhiteSpace(requestData)) return default(T);

            try
            {
                var value = requestData;

                return JsonConvert.DeserializeObject<T>(value, new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new StringEnumConverter() },
                    TypeNameHandling = TypeNameHandling.None
                });
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public string ObjectToJson<T>(T objectData)
        {
            if (objectData == null) return null;
            // A null object returns null rather than the text "null". Auto writes $type entries
            // only where an object's runtime type differs from its declared type.
            return JsonConvert.SerializeObject(objectData, Formatting.Indented, new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() },
                TypeNameHandling = TypeNameHandling.Auto
            });
        }
    }
}
