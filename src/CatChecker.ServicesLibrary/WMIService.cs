using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

using CatChecker.Library;

namespace CatChecker.ServicesLibrary
{
    /// <summary>
    /// Fragt den zu prüfenden Rechner per WMI ab; jede Abfrage ist eine WQL-Abfrage
    /// </summary>
    public class WMIService
    {
        public enum eventLogType
        {
            Applications,
            System,
            Security
        }

        private const string cimv2 = @"root\cimv2";
        private const string sccmUpdatesStore = @"root\ccm\SoftwareUpdates\UpdatesStore";
        private const string sccmActualConfig = @"root\ccm\Policy\Machine\ActualConfig";
        private const string sccmSoftMgmtAgent = @"root\ccm\SoftMgmtAgent";

        private string _host;
        private LoginItem _loginItem;
        private bool _connectLocal = true;
        private bool _isConnected;
        private string _connectionError = "";

        public WMIService(string host)
        {
            _host = host;
        }

        public LoginItem loginItem
        {
            get { return _loginItem; }
            set { _loginItem = value; }
        }
        /// <summary>
        /// true: ohne Anmeldedaten verbinden (WMI lehnt sie bei lokalen Verbindungen ab)
        /// </summary>
        public bool connectLocal
        {
            get { return _connectLocal; }
            set { _connectLocal = value; }
        }
        public bool isConnected
        {
            get { return _isConnected; }
        }
        public string connectionError
        {
            get { return _connectionError; }
        }

        private ManagementScope createScope(string wmiNamespace)
        {
            string path = @"\\" + _host + @"\" + wmiNamespace;
            if (_connectLocal || _loginItem == null)
            {
                return new ManagementScope(path);
            }
            ConnectionOptions options = new ConnectionOptions();
            options.Username = string.IsNullOrEmpty(_loginItem.domain) ? _loginItem.user : _loginItem.domain + @"\" + _loginItem.user;
            options.Password = _loginItem.pass;
            return new ManagementScope(path, options);
        }

        public void connect()
        {
            try
            {
                ManagementScope scope = createScope(cimv2);
                scope.Connect();
                _isConnected = scope.IsConnected;
                _connectionError = "";
            }
            catch (Exception e)
            {
                _isConnected = false;
                _connectionError = e.Message;
            }
        }

        private static Hashtable toHashtable(ManagementBaseObject managementObject)
        {
            Hashtable properties = new Hashtable();
            foreach (PropertyData property in managementObject.Properties)
            {
                properties[property.Name] = property.Value;
            }
            return properties;
        }

        private List<Hashtable> queryList(string wmiNamespace, string wql)
        {
            List<Hashtable> list = new List<Hashtable>();
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(createScope(wmiNamespace), new ObjectQuery(wql));
            using ManagementObjectCollection results = searcher.Get();
            foreach (ManagementBaseObject managementObject in results)
            {
                using (managementObject)
                {
                    list.Add(toHashtable(managementObject));
                }
            }
            return list;
        }

        private static string toGB(object bytes)
        {
            return Math.Round(Convert.ToDouble(bytes) / (1024.0 * 1024.0 * 1024.0), 2).ToString();
        }

        public SortedList<string, object> getComputerSystemSet()
        {
            SortedList<string, object> set = new SortedList<string, object>();
            foreach (Hashtable computerSystem in queryList(cimv2, "SELECT * FROM Win32_ComputerSystem"))
            {
                foreach (DictionaryEntry property in computerSystem)
                {
                    set[property.Key.ToString()] = property.Value;
                }
            }
            return set;
        }

        /// <summary>
        /// "Desktop" oder "Mobile" nach PCSystemType, sonst der Wert; fehlt er, ein Text mit "Wert nicht ermittelbar"
        /// </summary>
        public string getComputerSystemType()
        {
            foreach (Hashtable computerSystem in queryList(cimv2, "SELECT PCSystemType FROM Win32_ComputerSystem"))
            {
                if (computerSystem["PCSystemType"] == null)
                {
                    break;
                }
                switch (computerSystem["PCSystemType"].ToString())
                {
                    case "1": return "Desktop";
                    case "2": return "Mobile";
                    default: return "PCSystemType " + computerSystem["PCSystemType"];
                }
            }
            return "PCSystemType: Wert nicht ermittelbar";
        }

        /// <summary>
        /// lokale Festplattenpartitionen: Laufwerk und Größe, frei
        /// </summary>
        public List<DictionaryEntry> getHardDiskSet()
        {
            List<DictionaryEntry> disks = new List<DictionaryEntry>();
            foreach (Hashtable disk in queryList(cimv2, "SELECT DeviceID, FileSystem, Size, FreeSpace FROM Win32_LogicalDisk WHERE DriveType = 3"))
            {
                disks.Add(new DictionaryEntry(disk["DeviceID"], disk["FileSystem"] + ", " + toGB(disk["Size"]) + " GB, " + toGB(disk["FreeSpace"]) + " GB frei"));
            }
            return disks;
        }

        /// <summary>
        /// freier Platz der Systempartition als "&lt;Zahl&gt; GB"
        /// </summary>
        public string getFreeSystemPartitionSpace()
        {
            foreach (Hashtable os in queryList(cimv2, "SELECT SystemDrive FROM Win32_OperatingSystem"))
            {
                foreach (Hashtable disk in queryList(cimv2, "SELECT FreeSpace FROM Win32_LogicalDisk WHERE DeviceID = '" + os["SystemDrive"] + "'"))
                {
                    return toGB(disk["FreeSpace"]) + " GB";
                }
            }
            throw new Exception("Systempartition nicht gefunden");
        }

        public List<Hashtable> getServicesSet()
        {
            return queryList(cimv2, "SELECT Name, Description, PathName, ServiceType, StartMode, Started, Status FROM Win32_Service");
        }

        /// <summary>
        /// Eigenschaften des Dienstes, leer wenn es ihn nicht gibt
        /// </summary>
        public Hashtable getService(string name)
        {
            foreach (Hashtable service in queryList(cimv2, "SELECT * FROM Win32_Service WHERE Name = '" + name + "'"))
            {
                return service;
            }
            return new Hashtable();
        }

        public List<Hashtable> getUSBDevices()
        {
            return queryList(cimv2, "SELECT DeviceID, Description FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB%'");
        }

        public List<Hashtable> getEnvironmentSet()
        {
            return queryList(cimv2, "SELECT Name, UserName, VariableValue FROM Win32_Environment");
        }

        /// <summary>
        /// Einträge eines Ereignisprotokolls; Fehler schließen Überwachungsfehler ein, Informationen Überwachungserfolge
        /// </summary>
        public List<Hashtable> getEventLog(eventLogType type, bool showWarning, bool showError, bool showInformation)
        {
            List<string> eventTypes = new List<string>();
            if (showError)
            {
                eventTypes.Add("EventType = 1");
                eventTypes.Add("EventType = 5");
            }
            if (showWarning)
            {
                eventTypes.Add("EventType = 2");
            }
            if (showInformation)
            {
                eventTypes.Add("EventType = 3");
                eventTypes.Add("EventType = 4");
            }
            if (eventTypes.Count == 0)
            {
                return new List<Hashtable>();
            }
            string logFile = type == eventLogType.Applications ? "Application" : type.ToString();
            return queryList(cimv2, "SELECT Type, TimeGenerated, SourceName, EventCode, EventIdentifier, Message, CategoryString FROM Win32_NTLogEvent WHERE Logfile = '" + logFile + "' AND (" + string.Join(" OR ", eventTypes) + ")");
        }

        public List<Hashtable> getSCCMInstalledUpdates()
        {
            return queryList(sccmUpdatesStore, "SELECT Article, RevisionNumber, Status, Title FROM CCM_UpdateStatus WHERE Status = 'Installed'");
        }

        public List<Hashtable> getSCCMAddRemProgrammsList()
        {
            return queryList(cimv2, "SELECT DisplayName, ProdID, Publisher, Version FROM Win32Reg_AddRemovePrograms");
        }

        public List<Hashtable> getSCCMSoftwareAdvertisementsList()
        {
            return queryList(sccmActualConfig, "SELECT ADV_AdvertisementID, PKG_PackageID, PKG_Name, PKG_MIFPublisher, PKG_version, PRG_ProgramName, PRG_Comment, PRG_CommandLine FROM CCM_SoftwareDistribution");
        }

        public List<Hashtable> getSCCMScheduledItemsList()
        {
            return queryList(sccmSoftMgmtAgent, "SELECT AdvertisementID, PackageID, PackageName, StartTime, FailureCode, FailureReason, Success FROM CCM_ExecutionRequestEx");
        }
    }
}
