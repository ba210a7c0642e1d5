/*
 * Takes a request string and returns a response string.
 */
namespace Common.Utilities.CommonInterfaces
{
  internal interface IProcessor
  {
    string ProcessRequest(string request);
  }
}
