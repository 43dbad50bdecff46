// Stand-in for the Windows WMI service: the System.Management client classes the providers call
// (scopes, queries, searchers, objects, classes, method calls), answered from the XML machine file
// named by WMI_REPOSITORY (see Repository.cs and machine.xml). Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>The WBEM status codes the stand-in raises (values as in the WMI SDK).</summary>
    public enum ManagementStatus
    {
        Failed = unchecked((int)0x80041001),
        NotFound = unchecked((int)0x80041002),
        InvalidParameter = unchecked((int)0x80041008),
        InvalidNamespace = unchecked((int)0x8004100E),
        InvalidClass = unchecked((int)0x80041010),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E),
    }

    public class ManagementException : SystemException
    {
        public ManagementException(ManagementStatus errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ManagementStatus ErrorCode { get; private set; }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementPath
    {
        public string ClassName { get; set; }
        public string NamespacePath { get; set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly string m_namespace;
        private readonly string m_query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            m_namespace = scope;
            m_query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_namespace = scope == null ? null : scope.Path;
            m_query = query == null ? null : query.QueryString;
        }

        /// <summary>Runs the query against the machine file as it is now.</summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Repository.Query(m_namespace ?? @"root\cimv2", m_query));
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            m_items = items;
        }

        public int Count { get { return m_items.Count; } }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    /// <summary>
    /// A WMI object: class name, namespace and named properties. "__CLASS" reads the system
    /// property; reading a property the object does not hold throws NotFound.
    /// </summary>
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(string namespacePath, string className, List<string> classChain)
        {
            NamespacePath = namespacePath;
            ClassName = className;
            ClassChain = classChain ?? new List<string> { className };
        }

        internal string NamespacePath { get; set; }
        internal string ClassName { get; set; }
        /// <summary>The class and its superclasses, most derived first.</summary>
        internal List<string> ClassChain { get; set; }

        internal bool IsA(string className)
        {
            return ClassChain.Exists(c => string.Equals(c, className, StringComparison.OrdinalIgnoreCase));
        }

        public object this[string propertyName]
        {
            get
            {
                if (string.Equals(propertyName, "__CLASS", StringComparison.OrdinalIgnoreCase))
                {
                    return ClassName;
                }
                object value;
                if (propertyName == null || !m_properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException(ManagementStatus.NotFound, "Not found");
                }
                return value;
            }
            set
            {
                if (propertyName == null)
                {
                    throw new ManagementException(ManagementStatus.NotFound, "Not found");
                }
                m_properties[propertyName] = value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>Position of the instance among its namespace's instances in the file; -1 when not stored.</summary>
        internal int InstanceIndex { get; set; }

        internal ManagementObject(string namespacePath, string className, List<string> classChain)
            : base(namespacePath, className, classChain)
        {
            InstanceIndex = -1;
        }

        /// <summary>Re-reads the instance's properties from the machine file.</summary>
        public void Get()
        {
            if (InstanceIndex >= 0)
            {
                Repository.Refresh(this);
            }
        }

        /// <summary>An empty in-parameters object for the named method of this object's class.</summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return Repository.GetMethodParameters(this, methodName);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            return Repository.InvokeMethod(this, methodName, inParameters);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(ManagementPath path)
            : base(path == null ? null : path.NamespacePath, path == null ? null : path.ClassName, null)
        {
        }

        /// <summary>The instances of the class and of its subclasses.</summary>
        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.Query(NamespacePath ?? @"root\cimv2", "SELECT * FROM " + ClassName));
        }

        /// <summary>A new, unsaved instance of the class (the class must exist).</summary>
        public ManagementObject CreateInstance()
        {
            return Repository.CreateInstance(NamespacePath ?? @"root\cimv2", ClassName);
        }
    }
}
