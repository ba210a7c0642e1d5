/*
 * WMI query wrapper: call SetQuery first, then read the matching objects or one property's values.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.Collections.Generic;
  using System.Management;

  internal interface IManagementObjectSearcher
  {
    void SetQuery(string query);
    IEnumerable<ManagementObject> Get();
    List<string> GetPropertyValues(string propertyName);
  }
}
