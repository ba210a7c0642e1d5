/*
 * Converts objects to and from JSON with Newtonsoft.Json, writing enums as names and using
 * automatic type-name handling. Before deserializing, StringToObject scans the input for every
 * "$type" property and only proceeds if each names a resolvable type from an allowed assembly. Any
 * rejected, unparsable or failing input yields default(T) rather than an exception.
 */
using System;
using System.Linq;
using Common.PhoneHomeService.Interfaces.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Common.PhoneHomeService.Implementations.Utilities
{
    internal class JsonUtilities : IJsonUtilities
    {
        public T StringToObject<T>(string requestData)
        {
            // Blank input gives default(T): null for reference types, zero or empty for value
            // types.
            if (string.IsNullOrWhiteSpace(requestData))
                return default(T);

            try
            {
                var json = requestData;
                // Malformed JSON makes the scan throw, which the catch below turns into
                // default(T).
                if (!HasPermittedTypeNames(json, typeof(T)))
                    return default(T);
                var settings = new JsonSerializerSettings
                {
                    Converters = new JsonConverter[] { new StringEnumConverter() },
                    TypeNameHandling = TypeNameHandling.Auto
                };
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public string ObjectToJson<T>(T objectData)
        {
            // Null input returns null, not the JSON text "null".
            if (objectData == null)
                return null;

            var serializerSettings = new JsonSerializerSettings
            {
                Converters = new JsonConverter[] { new StringEnumConverter() },
                TypeNameHandling = TypeNameHandling.Auto
            };
            // With Auto, "$type" is written only where a value's runtime type differs from its
            // declared type.
            return JsonConvert.SerializeObject(objectData, Formatting.Indented, serializerSettings);
        }

        private static bool HasPermittedTypeNames(string json, Type rootType)
        {
            var root = JToken.Parse(json) as JContainer;
            // A bare scalar such as 42 has no properties, so it cannot carry "$type".
            if (root == null)
                return true;

            foreach (var property in root.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                // A non-string "$type", such as a number, rejects the whole document.
                if (property.Value.Type != JTokenType.String)
                    return false;
                // Passing false makes an unresolvable name return null instead of throwing, and
                // null rejects the document.
                var type = Type.GetType((string)property.Value, false);
                if (type == null || !IsPermittedType(type, rootType))
                    return false;
            }
            return true;
        }

        private static bool IsPermittedType(Type type, Type rootType)
        {
            if (type.IsArray)
                return IsPermittedType(type.GetElementType(), rootType);
            // For List<Foo>, Foo is checked first; List`1 then passes because it comes from the
            // core library.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                if (type.GetGenericArguments().Any(argument => !IsPermittedType(argument, rootType)))
                    return false;
                type = type.GetGenericTypeDefinition();
                if (type.Assembly == typeof(object).Assembly)
                    return true;
            }
            // A root type from the core library, such as object, grants nothing, so core types
            // alone never pass here.
            return type.Assembly == typeof(JsonUtilities).Assembly
                || type.Assembly == typeof(IJsonUtilities).Assembly
                || (type.Assembly == rootType.Assembly && rootType.Assembly != typeof(object).Assembly);
        }
    }
}
