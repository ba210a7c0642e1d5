/*
 * Lists the port numbers currently in use as integers.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.Collections.Generic;

  internal interface IPortUtilities
  {
    List<int> GetCurrentPortsInUse();
  }
}
