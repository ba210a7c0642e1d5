/*
 * Converts JSON text to a typed object and an object back to JSON.
 */
namespace Common.Utilities.CommonInterfaces
{
  internal interface IJsonUtilities
  {
    T StringToObject<T>(string requestData);
    string ObjectToJson<T>(T objectData);
  }
}
