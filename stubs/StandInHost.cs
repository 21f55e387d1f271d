// Stand-in for the Windows client that CAT_Checker checks (not that PC's software):
// one XML file per stand-in host, <host>.xml, in the folder named by the environment
// variable CATCHECKER_STANDIN_HOSTS (default: stubs/hosts beside the library). It holds
// the host's WMI objects (<wmi namespace="...">, one element per object, named after its
// class, its properties as attributes) and its registry (see Registry.cs). A host without
// a file does not answer.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace CatChecker.Stubs
{
    public static class StandInHost
    {
        public static string folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("CATCHECKER_STANDIN_HOSTS");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetDirectoryName(typeof(StandInHost).Assembly.Location), "stubs", "hosts") : folder;
            }
        }

        /// <summary>
        /// the host's data, null when the host has no file
        /// </summary>
        public static XmlElement load(string hostName)
        {
            string path = Path.Combine(folder, hostName.ToLowerInvariant() + ".xml");
            if (string.IsNullOrEmpty(hostName) || hostName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return document.DocumentElement;
        }

        /// <summary>
        /// the host's data; a host without a file does not answer the remote call (RPC)
        /// </summary>
        public static XmlElement connect(string hostName)
        {
            XmlElement host = load(hostName);
            if (host == null)
            {
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            }
            return host;
        }
    }
}
