using System;
using System.IO;
using System.Xml;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// legt Varianten des Beispielrechners catsmuc4711 als weitere Stand-in-Rechner an
    /// </summary>
    public static class StandInHosts
    {
        public const string sample = "catsmuc4711";

        private static string folder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "stubs", "hosts"); }
        }

        public static string create(string hostName, Action<XmlDocument> change)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(folder, sample + ".xml"));
            change(document);
            document.Save(Path.Combine(folder, hostName + ".xml"));
            return hostName;
        }

        public static XmlElement element(XmlDocument document, string xpath)
        {
            return (XmlElement)document.SelectSingleNode(xpath);
        }
    }
}
