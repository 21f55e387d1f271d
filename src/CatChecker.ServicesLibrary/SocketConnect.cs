using System;
using System.Net.Sockets;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Prüft, ob ein Rechner auf einem der NetBIOS-Ports 137, 138 oder 139 eine TCP-Verbindung annimmt
    /// </summary>
    public class SocketConnect
    {
        private const int timeout = 2000;
        private static readonly int[] _ports = { 137, 138, 139 };

        private int _reachedPort;

        public int reachedPort
        {
            get { return _reachedPort; }
        }

        public bool runSC(string ip)
        {
            foreach (int port in _ports)
            {
                using (TcpClient client = new TcpClient())
                {
                    try
                    {
                        if (client.ConnectAsync(ip, port).Wait(timeout))
                        {
                            _reachedPort = port;
                            return true;
                        }
                    }
                    catch (AggregateException)
                    {
                    }
                }
            }
            return false;
        }
    }
}
