using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using CatChecker.conf;
using CatChecker.Library.StateViewer;

namespace CatChecker.Library
{
    /// <summary>
    /// Liest die Einstellungsdatei conf/&lt;name&gt;.xml neben der Bibliothek:
    /// &lt;item id="..." value="..."/&gt; für Werte, &lt;item id="..."&gt;&lt;criteria value="..." state="..."/&gt;&lt;/item&gt;
    /// für Kriterienlisten und &lt;nonvalueitem .../&gt; für Einträge, die nur aus Attributen bestehen.
    /// </summary>
    public class XMLConfParser
    {
        private XmlDocument _document;
        private bool _initialized;

        public bool initialized
        {
            get { return _initialized; }
        }

        /// <param name="name">Name der Einstellungsdatei ohne Endung</param>
        /// <param name="mustExist">true: eine fehlende Datei ist ein Fehler; false: initialized bleibt false</param>
        public XMLConfParser(string name, bool mustExist)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(XMLConfParser).Assembly.Location), "conf", name + ".xml");
            if (!File.Exists(path))
            {
                if (mustExist)
                {
                    throw new FileNotFoundException("Konfigurationsdatei '" + name + ".xml' nicht gefunden", path);
                }
                return;
            }
            _document = new XmlDocument();
            _document.Load(path);
            _initialized = true;
        }

        private XmlElement getItemElement(string id)
        {
            if (!_initialized)
            {
                return null;
            }
            foreach (XmlElement item in _document.DocumentElement.GetElementsByTagName("item"))
            {
                if (item.GetAttribute("id") == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Wert des Eintrags mit der ID, null wenn es ihn nicht gibt
        /// </summary>
        public string getItemById(string id)
        {
            XmlElement item = getItemElement(id);
            if (item == null || !item.HasAttribute("value"))
            {
                return null;
            }
            return item.GetAttribute("value");
        }

        /// <summary>
        /// Kriterien (Wert und Status) des Eintrags mit der ID, leer wenn es ihn nicht gibt
        /// </summary>
        public List<ConfCriteriaItem> getCriteriaList(string id)
        {
            List<ConfCriteriaItem> criteriaList = new List<ConfCriteriaItem>();
            XmlElement item = getItemElement(id);
            if (item == null)
            {
                return criteriaList;
            }
            foreach (XmlElement criteria in item.GetElementsByTagName("criteria"))
            {
                criteriaList.Add(new ConfCriteriaItem(criteria.GetAttribute("value"), (state)Enum.Parse(typeof(state), criteria.GetAttribute("state"), true)));
            }
            return criteriaList;
        }

        /// <summary>
        /// Status eines Messwerts: der Status des größten Schwellwerts, den der Wert erreicht; undefined unterhalb aller Schwellwerte
        /// </summary>
        public state checkStateProperty(string id, double value)
        {
            state result = state.undefined;
            double reached = double.MinValue;
            foreach (ConfCriteriaItem criteria in getCriteriaList(id))
            {
                double threshold = double.Parse(criteria.Value, CultureInfo.InvariantCulture);
                if (value >= threshold && threshold >= reached)
                {
                    reached = threshold;
                    result = criteria.State;
                }
            }
            return result;
        }

        /// <summary>
        /// Attribute des ersten nonvalueitem, dessen Attribut den Wert hat; null wenn keines passt
        /// </summary>
        public Hashtable getNonvalueItem(string attribute, string value)
        {
            foreach (Hashtable item in getNonvalueItemList())
            {
                if (value.Equals(item[attribute]))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Attribute aller nonvalueitem-Einträge
        /// </summary>
        public List<Hashtable> getNonvalueItemList()
        {
            List<Hashtable> items = new List<Hashtable>();
            if (!_initialized)
            {
                return items;
            }
            foreach (XmlElement element in _document.DocumentElement.GetElementsByTagName("nonvalueitem"))
            {
                Hashtable item = new Hashtable();
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    item[attribute.Name] = attribute.Value;
                }
                items.Add(item);
            }
            return items;
        }
    }
}
