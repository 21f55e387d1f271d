using System.Collections;
using System.Collections.Generic;
using System.IO;

using CatChecker.Library;
using Microsoft.Win32;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Zugriffe auf die Registry des zu prüfenden Rechners
    /// </summary>
    public class RegistryService
    {
        private const string remoteRegistryServiceName = "RemoteRegistry";
        private const string profileListKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";

        /// <summary>
        /// "" wenn der Dienst RemoteRegistry des Rechners läuft, sonst der Grund
        /// </summary>
        public static string checkRemoteRegistryService(string host, LoginItem loginItem, bool connectRemote)
        {
            WMIService wmiService = new WMIService(host);
            if (connectRemote && loginItem != null && !string.IsNullOrEmpty(loginItem.user))
            {
                wmiService.loginItem = loginItem;
            }
            wmiService.connectLocal = !connectRemote;
            wmiService.connect();
            if (!wmiService.isConnected)
            {
                return wmiService.connectionError;
            }
            Hashtable service = wmiService.getService(remoteRegistryServiceName);
            if (service.Count == 0)
            {
                return "Dienst " + remoteRegistryServiceName + " nicht vorhanden";
            }
            if (!bool.Parse(service["Started"].ToString()))
            {
                return "Dienst " + remoteRegistryServiceName + " nicht gestartet";
            }
            return "";
        }

        /// <summary>
        /// Benutzerprofile des Rechners (ProfileList): name aus dem Profilpfad, profileType aus dem Eintrag
        /// </summary>
        public static List<Hashtable> getLoggedOnUsersFromComputer(string host)
        {
            List<Hashtable> profiles = new List<Hashtable>();
            using RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host);
            using RegistryKey profileList = localMachine.OpenSubKey(profileListKey);
            if (profileList == null)
            {
                return profiles;
            }
            foreach (string sid in profileList.GetSubKeyNames())
            {
                using RegistryKey profileKey = profileList.OpenSubKey(sid);
                object imagePath = profileKey.GetValue("ProfileImagePath");
                if (!sid.StartsWith("S-1-5-21-") || imagePath == null)
                {
                    continue;
                }
                object centralProfile = profileKey.GetValue("CentralProfile");
                Hashtable profile = new Hashtable();
                profile["name"] = Path.GetFileName(imagePath.ToString().Replace('\\', '/'));
                profile["profileType"] = centralProfile == null || centralProfile.ToString().Length == 0 ? "lokal" : "servergespeichert";
                profiles.Add(profile);
            }
            return profiles;
        }
    }
}
