using CatChecker.Library.Log;

using CatChecker.ServicesLibrary;

namespace CatChecker.TestLibrary
{
    /// <summary>
    /// standardisierte Liste der Testklassen innerhalb von CAT_Checker
    /// </summary>
    public class TestList
    {
        #region test
        /// <summary>
        /// ID für externen DNS-Lookup
        /// </summary>
        public const int externalDnsLookup = 1;
        /// <summary>
        /// ID für externen Ping
        /// </summary>
        public const int externalPing = 2;
        /// <summary>
        /// ID für externen Socketaufbau
        /// </summary>
        public const int externalSocketConnect = 3;
        /// <summary>
        /// ID für Check der WMI-Verfügbarkeit
        /// </summary>
        public const int wmiAvailability = 4;
        /// <summary>
        /// ID für WMI-Test der Festplattenpartitionen
        /// </summary>
        public const int wmiHardDiscConf = 5;
        /// <summary>
        /// ID für WMI-Test der Computerkonfiguration
        /// </summary>
        public const int wmiComputerSystemConf = 6;
        /// <summary>
        /// ID für WMI-Test der Rechnergattung
        /// </summary>
        public const int wmiComputerSystemType = 7;
        /// <summary>
        /// ID für WMI-Test der installierten Dienste
        /// </summary>
        public const int wmiServices = 8;
        /// <summary>
        /// ID für WMI-Test des Dokukameras
        /// </summary>
        public const int wmiDokukamera = 9;
        /// <summary>
        /// ID für WMI-Test der vorhandenen eScript Dienst
        /// </summary>
        public const int wmiEscriptService = 10;
        /// <summary>
        /// ID für Registry-Test auf erreichbaren RemoteRegistry-Dienst
        /// </summary>
        public const int registryRemoteRegistryAvailability = 12;
        /// <summary>
        /// ID für Registry-Test der ASAP-Softwareversion
        /// </summary>
        public const int registryASAPVer = 13;
        /// <summary>
        /// ID für Registry-Test der EPO-Verfügbarkeit
        /// </summary>
        public const int registryMcAfeeEPO = 14;
        /// <summary>
        /// ID für Registry-Test auf vorhandene VirusScan-Software
        /// </summary>
        public const int registryMcAfeeVS = 15;
        /// <summary>
        /// ID für Registry-Test auf vorhandene Host-Intrusion-Software
        /// </summary>
        public const int registryMcAfeeHIP = 16;
        /// <summary>
        /// ID für Registry-Test auf Energiemanagement
        /// </summary>
        public const int registryEnergyPolicy = 17;
        /// <summary>
        /// ID für Active-Directory-Test der Erreichbarkeit des Activ Directory LDAP-Server
        /// </summary>
        public const int activeDirectoryAvailability = 18;
        /// <summary>
        /// ID für Active-Directory-Test des Pfades im AD
        /// </summary>
        public const int activeDirectoryPfad = 19;
        /// <summary>
        /// ID für Active-Directory-Gruppenmitgliedschaft
        /// </summary>
        public const int activeDirectoryGroups = 20;
        /// <summary>
        /// ID für Active-Directory-Namensdefinitionen
        /// </summary>
        public const int activeDirectoryNameDefinitions = 21;
        /// <summary>
        /// ID für Active-Directory-letze Passwortänderung
        /// </summary>
        public const int activeDirectoryPWLastSet = 22;
        /// <summary>
        /// ID für Active-Directory-OU der Ressource im AD
        /// </summary>
        public const int activeDirectoryOU = 23;
        /// <summary>
        /// ID für Shutdown-Task
        /// </summary>
        public const int externalShutdownTask = 24;
        /// <summary>
        /// ID für Datenbank HANI
        /// </summary>
        public const int dbHani = 25;
        /// <summary>
        /// ID für WMI-Test des installierten Softwarestand des SCCM-Clients
        /// </summary>
        public const int wmiSCCMInstalledSoftware = 26;
        /// <summary>
        /// ID für WMI-Test des installierten Patchstand des SCCM-Clients
        /// </summary>
        public const int wmiSCCMInstalledPatches = 27;
        /// <summary>
        /// ID für WMI-Test des Softwareadvertisements des SCCM-Clients
        /// </summary>
        public const int wmiSCCMSoftwareAdvertisements = 28;
        /// <summary>
        /// ID für WMI-Test des Schedulings des SCCM-Clients
        /// </summary>
        public const int wmiSCCMSchedules = 29;
        /// <summary>
        /// ID für Registry-Test der Userprofilanzahl
        /// </summary>
        public const int registryUserProfile = 30;
        /// <summary>
        /// ID für WMI-Test des Event-Logs der Anwendung
        /// </summary>
        public const int wmiEventLogApplication = 31;
        /// <summary>
        /// ID für WMI-Test des Event-Logs des Systems
        /// </summary>
        public const int wmiEventLogSystem = 32;
        /// <summary>
        /// ID für Active-Directory-BZ-Gruppenmitgliedschaft
        /// </summary>
        public const int activeDirectoryInBZGroup = 33;
        /// <summary>
        /// ID für Active-Directory-Hostname und CN-Konsistenz
        /// </summary>
        public const int activeDirectoryHostnameConsistency = 34;
        /// <summary>
        /// ID für WMI-Test der Umgebungsvariablen
        /// </summary>
        public const int wmiEnvironmentVariables = 11;
        #endregion
    }

}
