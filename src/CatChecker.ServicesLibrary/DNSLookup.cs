using System;
using System.Net;
using System.Net.Sockets;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Löst einen Hostnamen über den DNS auf
    /// </summary>
    public class DNSLookup
    {
        private bool _resolveSuccessfull;
        private string _resolveState;
        private string _resolvedHost;
        private IPAddress _resolvedIP;

        public DNSLookup(string host)
        {
            try
            {
                IPHostEntry entry = Dns.GetHostEntry(host);
                foreach (IPAddress address in entry.AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _resolvedIP = address;
                        break;
                    }
                }
                if (_resolvedIP == null)
                {
                    _resolveState = "Keine IPv4-Adresse für '" + host + "' gefunden";
                    return;
                }
                _resolvedHost = entry.HostName;
                _resolveSuccessfull = true;
                _resolveState = "'" + host + "' aufgelöst zu " + _resolvedIP;
            }
            catch (Exception e)
            {
                _resolveState = e.Message;
            }
        }

        public bool resolveSuccessfull
        {
            get { return _resolveSuccessfull; }
        }
        public string resolveState
        {
            get { return _resolveState; }
        }
        public string resolvedHost
        {
            get { return _resolvedHost; }
        }
        public IPAddress resolvedIP
        {
            get { return _resolvedIP; }
        }
    }
}
