// Stand-in for Windows Management Instrumentation (WMI) as System.Management's searcher shows it:
// Mono's ManagementObjectSearcher.Get throws NotImplementedException on Linux, and the machine's
// Plug and Play devices are a Windows host service. The objects are the lines of the text file
// named by the environment variable WMI_OBJECTS: a line an object, tab-separated NAME=VALUE
// properties, its class in __CLASS (e.g. "__CLASS=Win32_PnPEntity<TAB>DeviceID=...<TAB>Caption=...").
// A query "SELECT * FROM <class> [WHERE <property> IS [NOT] NULL [AND ...]]" picks them. Written
// from the callers.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A WMI object: its properties by name (null for one it does not have).
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, string> _properties;

        internal ManagementBaseObject(Dictionary<string, string> properties)
        {
            _properties = properties;
        }

        /// <summary>The value of the property, or null.</summary>
        public object this[string propertyName]
        {
            get
            {
                string value;
                return _properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    /// <summary>
    /// The objects a query found.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    /// <summary>
    /// Runs a WQL query over the objects of WMI_OBJECTS.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// The objects of the query's class that meet each of its conditions; none when
        /// WMI_OBJECTS names no file. A query of another form throws ManagementException.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match query = Regex.Match(_query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+))?$", RegexOptions.IgnoreCase);
            if (!query.Success)
            {
                throw new ManagementException("Invalid query");
            }
            List<Match> conditions = (query.Groups[2].Success ? Regex.Split(query.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase) : new string[0])
                .Select(c => Regex.Match(c, @"^\s*(\w+)\s+IS\s+(NOT\s+)?NULL\s*$", RegexOptions.IgnoreCase)).ToList();
            if (conditions.Any(c => !c.Success))
            {
                throw new ManagementException("Invalid query");
            }
            string file = Environment.GetEnvironmentVariable("WMI_OBJECTS");
            IEnumerable<string> lines = string.IsNullOrEmpty(file) || !File.Exists(file) ? new string[0] : File.ReadAllLines(file);
            List<ManagementBaseObject> found = lines
                .Select(l => l.Split('\t').Where(f => f.Contains("=")).GroupBy(f => f.Substring(0, f.IndexOf('='))).ToDictionary(g => g.Key, g => g.Last().Substring(g.Key.Length + 1), StringComparer.OrdinalIgnoreCase))
                .Select(p => new ManagementBaseObject(p))
                .Where(o => string.Equals((string)o["__CLASS"], query.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                .Where(o => conditions.All(c => (o[c.Groups[1].Value] == null) != c.Groups[2].Success))
                .ToList();
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A query WMI cannot run.
    /// </summary>
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
