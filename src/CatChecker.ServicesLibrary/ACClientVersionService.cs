using System;

using CatChecker.Library;
using Microsoft.Win32;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Version des AC-Clients (ASAPVER) und ob es Einstellungen für sie gibt
    /// </summary>
    public class ACClientVersionService
    {
        /// <summary>
        /// ASAPVER aus der Registry des Rechners, null wenn nicht vorhanden
        /// </summary>
        public static string getVersion(string host)
        {
            using RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host);
            using RegistryKey environment = localMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\");
            object version = environment == null ? null : environment.GetValue("ASAPVER");
            return version == null ? null : version.ToString();
        }

        /// <summary>
        /// true, wenn die Version unter clientVersions in basisinfo steht
        /// </summary>
        public static bool isClientVersionKnown(string version)
        {
            string knownVersions = new XMLConfParser("basisinfo", true).getItemById("clientVersions");
            if (knownVersions == null)
            {
                return false;
            }
            foreach (string knownVersion in knownVersions.Split(';'))
            {
                if (knownVersion.Trim() == version)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
