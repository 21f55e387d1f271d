using System;
using System.Data;
using System.Runtime.Serialization;

namespace CatChecker.Library.CatCheckerDataSet
{
    /// <summary>
    /// Basis der Ergebnistabellen: legt die Spalten in der Reihenfolge an, in der die Tests ihre Zeilen füllen
    /// </summary>
    [Serializable]
    public abstract class CatCheckerDataTable : DataTable
    {
        protected CatCheckerDataTable(string tableName, params string[] columnNames) : base(tableName)
        {
            foreach (string columnName in columnNames)
            {
                Columns.Add(columnName, typeof(string));
            }
        }

        protected CatCheckerDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class KeyValueDataTable : CatCheckerDataTable
    {
        public KeyValueDataTable() : base("KeyValue", "Key", "Value") { }
        protected KeyValueDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class KeyStateDataTable : CatCheckerDataTable
    {
        public KeyStateDataTable() : base("KeyState", "Key", "State") { }
        protected KeyStateDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EnvironmentDataTable : CatCheckerDataTable
    {
        public EnvironmentDataTable() : base("Environment", "Name", "UserName", "VariableValue") { }
        protected EnvironmentDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InstalledUpdatesDataTable : CatCheckerDataTable
    {
        public InstalledUpdatesDataTable() : base("InstalledUpdates", "Article", "RevisionNumber", "Status", "Title") { }
        protected InstalledUpdatesDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InstalledSoftwareDataTable : CatCheckerDataTable
    {
        public InstalledSoftwareDataTable() : base("InstalledSoftware", "DisplayName", "ProdID", "Publisher", "Version") { }
        protected InstalledSoftwareDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EventLogDataTable : CatCheckerDataTable
    {
        public EventLogDataTable() : base("EventLog", "Type", "TimeGenerated", "SourceName", "EventCode", "EventIdentifier", "Message", "CategoryString")
        {
            Columns["TimeGenerated"].DataType = typeof(DateTime);
        }
        protected EventLogDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class SoftwareAdvertisementsDataTable : CatCheckerDataTable
    {
        public SoftwareAdvertisementsDataTable() : base("SoftwareAdvertisements", "AdvertisementID", "PackageID", "PackageName", "Publisher", "Version", "ProgramName", "Comment", "CommandLine") { }
        protected SoftwareAdvertisementsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ScheduledInstallationsDataTable : CatCheckerDataTable
    {
        public ScheduledInstallationsDataTable() : base("ScheduledInstallations", "AdvertisementID", "PackageID", "PackageName", "StartTime", "FailureCode", "FailureReason", "Success") { }
        protected ScheduledInstallationsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ServicesDataTable : CatCheckerDataTable
    {
        public ServicesDataTable() : base("Services", "Name", "Description", "PathName", "ServiceType", "StartMode", "Started", "Status") { }
        protected ServicesDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
