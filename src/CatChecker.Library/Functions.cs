using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace CatChecker.Library
{
    /// <summary>
    /// Hilfsfunktionen der Tests
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// true, wenn der Text eine vollständige IPv4- oder eine IPv6-Adresse ist
        /// </summary>
        public static bool isIPAddress(string address)
        {
            IPAddress ip;
            if (string.IsNullOrEmpty(address) || !IPAddress.TryParse(address, out ip))
            {
                return false;
            }
            return ip.AddressFamily == AddressFamily.InterNetworkV6 || address.Split('.').Length == 4;
        }

        /// <summary>
        /// Hostname ohne Domäne ("pc.corp.example" -> "pc"); IP-Adressen bleiben unverändert
        /// </summary>
        public static string getDomainlessHost(string host)
        {
            if (string.IsNullOrEmpty(host) || isIPAddress(host) || host.IndexOf('.') < 0)
            {
                return host;
            }
            return host.Substring(0, host.IndexOf('.'));
        }

        public static string implodeArray(string[] parts, string glue)
        {
            return string.Join(glue, parts);
        }

        /// <summary>
        /// wandelt einen WMI-Zeitstempel (CIM_DATETIME, yyyymmddHHMMSS.mmmmmmsUUU) in die lokale Zeit
        /// </summary>
        public static DateTime WMIDateStringToDate(string wmiDate)
        {
            DateTime written = DateTime.ParseExact(wmiDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (wmiDate.Length >= 21)
            {
                written = written.AddTicks(long.Parse(wmiDate.Substring(15, 6)) * 10);
            }
            if (wmiDate.Length < 25)
            {
                return written;
            }
            int offsetMinutes = int.Parse(wmiDate.Substring(21, 4), CultureInfo.InvariantCulture);
            return new DateTimeOffset(written, TimeSpan.FromMinutes(offsetMinutes)).LocalDateTime;
        }

        /// <summary>
        /// wandelt einen AD-Zeitstempel (LargeInteger, FILETIME) in die lokale Zeit
        /// </summary>
        public static DateTime getDateTimeFromLargeInteger(Int64 largeInteger)
        {
            return DateTime.FromFileTime(largeInteger);
        }
    }
}
