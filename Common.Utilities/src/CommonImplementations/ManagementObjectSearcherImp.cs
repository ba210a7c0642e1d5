/*
 * Runs WMI queries through ManagementObjectSearcher behind IManagementObjectSearcher. SetQuery
 * stores the query text that each later Get and GetPropertyValues call runs.
 */
using Common.Utilities.CommonInterfaces;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Common.Utilities.CommonImplementations
{
    internal class ManagementObjectSearcherImp : IManagementObjectSearcher
    {
        ManagementObjectSearcher _searcher;

        public ManagementObjectSearcherImp()
        {
            _searcher = new ManagementObjectSearcher();
        }

        public void SetQuery(string query)
        {
            _searcher.Query = new ObjectQuery(query);
        }

        public IEnumerable<ManagementObject> Get()
        {
            // ToList runs the query immediately and keeps the results, so each call queries WMI
            // again.
            return _searcher.Get().Cast<ManagementObject>().ToList();
        }

        public List<string> GetPropertyValues(string propertyName)
        {
            var list = new List<string>();
            // Each call re-runs the query. Objects whose property is null are skipped, so the list
            // can be shorter than the result set.
            foreach (ManagementObject item in Get())
            {
                var value = item.Properties[propertyName].Value;
                if (value != null)
                {
                    list.Add(value.ToString());
                }
            }
            return list;
        }
    }
}
