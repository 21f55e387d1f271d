using System;
using System.IO;
using System.Xml;

using CatChecker.Stubs;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// legt Varianten des Beispielrechners catsmuc4711 als weitere Stand-in-Rechner an
    /// </summary>
    public static class StandInHosts
    {
        public const string sample = "catsmuc4711";

        public static string create(string hostName, Action<XmlDocument> change)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(StandInHost.folder, sample + ".xml"));
            change(document);
            document.Save(Path.Combine(StandInHost.folder, hostName + ".xml"));
            return hostName;
        }

        public static XmlElement element(XmlDocument document, string xpath)
        {
            return (XmlElement)document.SelectSingleNode(xpath);
        }
    }
}
