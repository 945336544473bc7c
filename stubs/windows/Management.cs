// Stand-in for System.Management (WMI) off Windows: answers the Win32_PnPEntity queries that
// COMPortTool sends from the PnP entities of the machine file (see WindowsMachine.cs).
#nullable disable
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex s_query = new(@"^SELECT \* FROM Win32_PnPEntity(?: WHERE Caption like '(.*)' OR Name like '(.*)')?$", RegexOptions.IgnoreCase);
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public IEnumerable<ManagementBaseObject> Get()
        {
            Match match = s_query.Match(_queryString);
            // Any query other than the full Win32_PnPEntity list, or that list filtered by one
            // Caption LIKE and one Name LIKE, throws here. Real WMI evaluates any valid WQL query.
            if (!match.Success)
                throw new NotSupportedException("Query not held by the stand-in: " + _queryString);

            List<ManagementBaseObject> found = new();
            foreach (JsonNode entity in WindowsMachine.Load()["pnpEntities"].AsArray())
            {
                ManagementBaseObject obj = new(entity.AsObject());
                if (!match.Groups[1].Success || Like((string)obj["Caption"], match.Groups[1].Value) || Like((string)obj["Name"], match.Groups[2].Value))
                    found.Add(obj);
            }
            return found;
        }

        /// <summary>
        /// WQL LIKE: % is any text, _ any one character, case does not matter; \ escapes the next
        /// character in the literal.
        /// </summary>
        private static bool Like(string value, string pattern)
        {
            string regex = Regex.Replace(pattern, @"\\(.)|%|_|[^\\%_]+", m => m.Value == "%" ? ".*" : m.Value == "_" ? "." : Regex.Escape(m.Groups[1].Success ? m.Groups[1].Value : m.Value));
            return value != null && Regex.IsMatch(value, "^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        /// <summary>
        /// The Win32_PnPEntity properties the machine file describes; one it leaves out is null.
        /// </summary>
        private static readonly string[] s_names = { "Name", "Caption", "DeviceID", "Manufacturer", "Description", "Service" };

        internal ManagementBaseObject(JsonObject entity)
        {
            Properties = new PropertyDataCollection(s_names.Select(x => new PropertyData(x, entity[x]?.GetValue<string>())).ToList());
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }
    }

    public class PropertyDataCollection
    {
        private readonly List<PropertyData> _properties;

        internal PropertyDataCollection(List<PropertyData> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// An unknown property name throws KeyNotFoundException in this stub, where
        /// System.Management throws a ManagementException.
        /// </summary>
        public PropertyData this[string propertyName] => _properties.Find(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase)) ?? throw new KeyNotFoundException("Not found: " + propertyName);
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
