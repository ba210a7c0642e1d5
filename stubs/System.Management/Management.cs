// Stand-in for WMI (Windows Management Instrumentation) through System.Management: there is no WMI
// service on this machine, so every query answers with no rows, as a query that matches nothing.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class PropertyDataCollection
    {
        /// <summary>
        /// Nothing ever fills this dictionary, so every lookup throws; the real collection holds
        /// the properties of the WMI object it belongs to.
        /// </summary>
        private readonly Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data;
                if (!_properties.TryGetValue(propertyName, out data)) throw new ManagementException("Not found");
                return data;
            }
        }
    }

    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> _objects = new List<ManagementBaseObject>();

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher()
        {
        }

        public ManagementObjectSearcher(string queryString) : this(null, queryString)
        {
        }

        /// <summary>
        /// The scope argument is dropped here, while the real searcher runs the query against that
        /// WMI scope.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            Query = new ObjectQuery(queryString);
        }

        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection();
        }
    }
}
