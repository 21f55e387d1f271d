using System.Net.NetworkInformation;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Pingt einen Rechner per ICMP an
    /// </summary>
    public class Ping
    {
        private const int timeout = 3000;

        private string _host;
        private string _resolvedAddress;

        public Ping(string host)
        {
            _host = host;
        }

        public string resolvedAddress
        {
            get { return _resolvedAddress; }
        }

        /// <param name="host">anzupingender Rechner; leer: der Rechner aus dem Konstruktor</param>
        public IPStatus runPing(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                host = _host;
            }
            using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
            {
                PingReply reply = ping.Send(host, timeout);
                if (reply.Status == IPStatus.Success)
                {
                    _resolvedAddress = reply.Address.ToString();
                }
                return reply.Status;
            }
        }
    }
}
