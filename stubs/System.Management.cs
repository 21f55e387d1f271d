// Stand-in for System.Management (WMI), which answers only on Windows: the types
// WMIService uses, answering each WQL "SELECT ... FROM <class> [WHERE ...]" from the
// stand-in host's file (see StandInHost.cs). Compiled into the library in place of
// the Windows-only package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

using CatChecker.Stubs;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ManagementScope
    {
        private string _host;
        private string _namespace;
        private XmlElement _data;

        public ManagementScope(string path)
        {
            string[] parts = path.TrimStart('\\').Split(new[] { '\\' }, 2);
            _host = parts[0];
            _namespace = parts.Length > 1 ? parts[1] : @"root\cimv2";
        }

        public ManagementScope(string path, ConnectionOptions options) : this(path) { }

        public bool IsConnected
        {
            get { return _data != null; }
        }

        public void Connect()
        {
            _data = StandInHost.connect(_host);
        }

        internal IEnumerable<XmlElement> objectsOf(string className)
        {
            foreach (XmlElement wmi in _data.GetElementsByTagName("wmi"))
            {
                if (string.Equals(wmi.GetAttribute("namespace"), _namespace, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XmlNode node in wmi.ChildNodes)
                    {
                        if (node is XmlElement && string.Equals(node.Name, className, StringComparison.OrdinalIgnoreCase))
                        {
                            yield return (XmlElement)node;
                        }
                    }
                }
            }
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private ManagementScope _scope;
        private ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!_scope.IsConnected)
            {
                _scope.Connect();
            }
            Wql wql = new Wql(_query.QueryString);
            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            foreach (XmlElement element in _scope.objectsOf(wql.className))
            {
                if (wql.matches(element))
                {
                    found.Add(new ManagementBaseObject(wql.select(element)));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
            _query = null;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
            _objects = null;
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class ManagementBaseObject : IDisposable
    {
        private List<PropertyData> _properties;

        internal ManagementBaseObject(List<PropertyData> properties)
        {
            _properties = properties;
        }

        public List<PropertyData> Properties
        {
            get { return _properties; }
        }

        public void Dispose()
        {
            _properties = null;
        }
    }

    /// <summary>
    /// WQL: SELECT * | name, ... FROM class [WHERE condition] with AND, OR, parentheses
    /// and the comparisons = and LIKE on single-quoted or bare values
    /// </summary>
    internal class Wql
    {
        private static readonly Regex _statement = new Regex(@"^\s*SELECT\s+(?<select>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>.+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _token = new Regex(@"\s*('[^']*'|[=()]|\w+)");

        internal string className;
        private List<string> _select;
        private List<string> _tokens = new List<string>();
        private int _position;

        internal Wql(string query)
        {
            Match statement = _statement.Match(query);
            if (!statement.Success)
            {
                throw new ArgumentException("Invalid query", query);
            }
            className = statement.Groups["class"].Value;
            string select = statement.Groups["select"].Value.Trim();
            if (select != "*")
            {
                _select = new List<string>();
                foreach (string name in select.Split(','))
                {
                    _select.Add(name.Trim());
                }
            }
            if (statement.Groups["where"].Success)
            {
                foreach (Match token in _token.Matches(statement.Groups["where"].Value))
                {
                    _tokens.Add(token.Groups[1].Value);
                }
            }
        }

        internal List<PropertyData> select(XmlElement element)
        {
            List<PropertyData> properties = new List<PropertyData>();
            if (_select == null)
            {
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    properties.Add(new PropertyData(attribute.Name, attribute.Value));
                }
                return properties;
            }
            foreach (string name in _select)
            {
                properties.Add(new PropertyData(name, element.HasAttribute(name) ? element.GetAttribute(name) : null));
            }
            return properties;
        }

        internal bool matches(XmlElement element)
        {
            if (_tokens.Count == 0)
            {
                return true;
            }
            _position = 0;
            bool result = orCondition(element);
            if (_position != _tokens.Count)
            {
                throw new ArgumentException("Invalid query");
            }
            return result;
        }

        private string next()
        {
            if (_position >= _tokens.Count)
            {
                throw new ArgumentException("Invalid query");
            }
            return _tokens[_position++];
        }

        private bool peek(string keyword)
        {
            return _position < _tokens.Count && string.Equals(_tokens[_position], keyword, StringComparison.OrdinalIgnoreCase);
        }

        private bool orCondition(XmlElement element)
        {
            bool result = andCondition(element);
            while (peek("OR"))
            {
                _position++;
                result = andCondition(element) | result;
            }
            return result;
        }

        private bool andCondition(XmlElement element)
        {
            bool result = condition(element);
            while (peek("AND"))
            {
                _position++;
                result = condition(element) & result;
            }
            return result;
        }

        private bool condition(XmlElement element)
        {
            if (peek("("))
            {
                _position++;
                bool result = orCondition(element);
                if (next() != ")")
                {
                    throw new ArgumentException("Invalid query");
                }
                return result;
            }
            return comparison(element);
        }

        private bool comparison(XmlElement element)
        {
            string property = next();
            string op = next().ToUpperInvariant();
            string expected = next().Trim('\'');
            if (op != "=" && op != "LIKE")
            {
                throw new ArgumentException("Invalid query");
            }
            if (!element.HasAttribute(property))
            {
                return false;
            }
            if (op == "LIKE")
            {
                expected = "^" + Regex.Escape(expected).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(element.GetAttribute(property), expected, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return string.Equals(element.GetAttribute(property), expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
