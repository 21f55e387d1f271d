// Stand-in for Microsoft.Win32.RegistryKey's remote registry (Windows only): the members
// the tests call, served from the stand-in host's file (see StandInHost.cs):
// <registry hive="LocalMachine"><key path="SOFTWARE\..."><value name="..." data="..."/></key></registry>.
// Key paths and names are case-insensitive; parent keys need no entry of their own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using CatChecker.Stubs;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        CurrentUser,
        LocalMachine
    }

    public class RegistryKey : IDisposable
    {
        private List<XmlElement> _keys;
        private string _path;

        private RegistryKey(List<XmlElement> keys, string path)
        {
            _keys = keys;
            _path = path;
        }

        public static RegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName)
        {
            XmlElement host = StandInHost.load(machineName);
            if (host == null)
            {
                throw new IOException("The network path was not found.");
            }
            List<XmlElement> keys = new List<XmlElement>();
            foreach (XmlElement registry in host.GetElementsByTagName("registry"))
            {
                if (registry.GetAttribute("hive") == hKey.ToString())
                {
                    foreach (XmlElement key in registry.GetElementsByTagName("key"))
                    {
                        keys.Add(key);
                    }
                }
            }
            return new RegistryKey(keys, "");
        }

        private static string normalize(string path)
        {
            return path.Trim('\\').ToLowerInvariant();
        }

        private string childPath(string name)
        {
            return _path.Length == 0 ? normalize(name) : _path + "\\" + normalize(name);
        }

        public RegistryKey OpenSubKey(string name)
        {
            string path = childPath(name);
            foreach (XmlElement key in _keys)
            {
                string keyPath = normalize(key.GetAttribute("path"));
                if (keyPath == path || keyPath.StartsWith(path + "\\"))
                {
                    return new RegistryKey(_keys, path);
                }
            }
            return null;
        }

        public string[] GetSubKeyNames()
        {
            List<string> names = new List<string>();
            string prefix = _path.Length == 0 ? "" : _path + "\\";
            foreach (XmlElement key in _keys)
            {
                string keyPath = key.GetAttribute("path").Trim('\\');
                if (keyPath.Length > prefix.Length && keyPath.ToLowerInvariant().StartsWith(prefix))
                {
                    string name = keyPath.Substring(prefix.Length).Split('\\')[0];
                    if (!names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        names.Add(name);
                    }
                }
            }
            return names.ToArray();
        }

        public void Close()
        {
            _keys = null;
        }

        public void Dispose()
        {
            Close();
        }

        private IEnumerable<XmlElement> values()
        {
            foreach (XmlElement key in _keys)
            {
                if (normalize(key.GetAttribute("path")) == _path)
                {
                    foreach (XmlElement value in key.GetElementsByTagName("value"))
                    {
                        yield return value;
                    }
                }
            }
        }

        public string[] GetValueNames()
        {
            List<string> names = new List<string>();
            foreach (XmlElement value in values())
            {
                names.Add(value.GetAttribute("name"));
            }
            return names.ToArray();
        }

        public object GetValue(string name)
        {
            foreach (XmlElement value in values())
            {
                if (string.Equals(value.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                {
                    return value.GetAttribute("data");
                }
            }
            return null;
        }
    }
}
