using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Text.RegularExpressions;

using CatChecker.Library;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Fragt das Active Directory per LDAP über TLS (LDAPS) nach dem Computerobjekt des zu prüfenden Rechners;
    /// Server, Basis-DN und Anmeldekonto stehen in conf/directory.xml
    /// </summary>
    public class ADService
    {
        private static readonly string[] _nameAttributes = { "cn", "name", "samaccountname", "dnshostname", "serviceprincipalname", "distinguishedname" };

        private bool _lastQueryOK;
        private string _lastQueryStatus = "";

        public bool lastQueryOK
        {
            get { return _lastQueryOK; }
        }
        public string lastQueryStatus
        {
            get { return _lastQueryStatus; }
        }

        /// <summary>
        /// sucht die Computerobjekte zum Filter; null, wenn die Abfrage scheitert (lastQueryStatus sagt warum)
        /// </summary>
        private SearchResultEntryCollection search(string filter, params string[] attributes)
        {
            try
            {
                XMLConfParser directory = new XMLConfParser("directory", true);
                LdapDirectoryIdentifier server = new LdapDirectoryIdentifier(directory.getItemById("ldapServer"), int.Parse(directory.getItemById("ldapPort")));
                using (LdapConnection connection = new LdapConnection(server, new NetworkCredential(directory.getItemById("ldapBindDN"), directory.getItemById("ldapBindPassword")), AuthType.Basic))
                {
                    connection.SessionOptions.ProtocolVersion = 3;
                    connection.SessionOptions.SecureSocketLayer = true;
                    connection.Timeout = TimeSpan.FromSeconds(10);
                    SearchRequest request = new SearchRequest(directory.getItemById("ldapBaseDN"), "(&(objectClass=computer)" + filter + ")", SearchScope.Subtree, attributes);
                    SearchResponse response = (SearchResponse)connection.SendRequest(request);
                    _lastQueryOK = true;
                    _lastQueryStatus = "";
                    return response.Entries;
                }
            }
            catch (Exception e)
            {
                _lastQueryOK = false;
                _lastQueryStatus = e.Message;
                return null;
            }
        }

        private SearchResultEntry findComputer(string host, params string[] attributes)
        {
            SearchResultEntryCollection entries = search("(cn=" + Functions.getDomainlessHost(host) + ")", attributes);
            if (entries == null || entries.Count == 0)
            {
                return null;
            }
            return entries[0];
        }

        private static List<string> values(SearchResultEntry entry, string attribute)
        {
            List<string> values = new List<string>();
            if (entry.Attributes.Contains(attribute))
            {
                foreach (string value in entry.Attributes[attribute].GetValues(typeof(string)))
                {
                    values.Add(value);
                }
            }
            return values;
        }

        /// <summary>
        /// Namen des Computerobjekts (Attributnamen klein, serviceprincipalname als Liste); leer, wenn es fehlt.
        /// Der DN kommt mit groß geschriebenen Attributtypen, wie das AD ihn schreibt (CN=...,OU=...,DC=...)
        /// </summary>
        public Hashtable getNameDefinitions(string host)
        {
            Hashtable names = new Hashtable();
            SearchResultEntry entry = findComputer(host, _nameAttributes);
            if (entry == null)
            {
                return names;
            }
            foreach (string attribute in _nameAttributes)
            {
                List<string> attributeValues = values(entry, attribute);
                if (attribute == "serviceprincipalname")
                {
                    names[attribute] = attributeValues;
                }
                else if (attributeValues.Count > 0)
                {
                    names[attribute] = attributeValues[0];
                }
            }
            names["distinguishedname"] = Regex.Replace(entry.DistinguishedName, "(^|,)([A-Za-z]+)=", match => match.Groups[1].Value + match.Groups[2].Value.ToUpperInvariant() + "=");
            return names;
        }

        /// <summary>
        /// Namen (CN) der Gruppen, in denen der Computer Mitglied ist
        /// </summary>
        public List<string> getGroupsFromComputer(string host)
        {
            List<string> groups = new List<string>();
            SearchResultEntry entry = findComputer(host, "memberOf");
            if (entry == null)
            {
                return groups;
            }
            foreach (string groupDN in values(entry, "memberof"))
            {
                string rdn = groupDN.Split(',')[0];
                groups.Add(rdn.Substring(rdn.IndexOf('=') + 1));
            }
            return groups;
        }

        /// <summary>
        /// pwdlastset (Int64) des Computerkontos; leer, wenn es fehlt
        /// </summary>
        public Hashtable getUserState(string host)
        {
            Hashtable userState = new Hashtable();
            SearchResultEntry entry = findComputer(host, "pwdLastSet");
            List<string> pwdLastSet = entry == null ? new List<string>() : values(entry, "pwdlastset");
            if (pwdLastSet.Count > 0)
            {
                userState["pwdlastset"] = Int64.Parse(pwdLastSet[0]);
            }
            return userState;
        }

        /// <summary>
        /// Namen der Computer, deren Name mit dem Präfix beginnt und deren Host-ID (der Name ab der 8. Stelle) gleich hostID ist
        /// </summary>
        public List<string> wildcardSearchByHostID(int hostID, string prefix)
        {
            List<string> computers = new List<string>();
            SearchResultEntryCollection entries = search("(cn=" + prefix + "*" + hostID + ")", "cn");
            if (entries == null)
            {
                return computers;
            }
            foreach (SearchResultEntry entry in entries)
            {
                string cn = values(entry, "cn")[0];
                int entryHostID;
                if (cn.Length > 7 && int.TryParse(cn.Substring(7), out entryHostID) && entryHostID == hostID)
                {
                    computers.Add(cn);
                }
            }
            return computers;
        }
    }
}
