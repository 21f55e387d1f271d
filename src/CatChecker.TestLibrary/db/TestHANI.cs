/*
 * Looks the tested host up in an asset inventory database over ODBC and presents each matching
 * record as a key/value grid. Connection details come from the basisinfo configuration; the host
 * name without its domain, upper-cased, is matched against the NETZBEGR1 column, and each record's
 * status code is resolved to text by a join. Exactly one match is ok; none or several are
 * warnings, as are a missing connection or any exception. Like the other tests it is set up
 * through properties, and run always ends by building a dataGrid TestResult and raising testDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.Library.StateViewer;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.db.odbc;
using CatChecker.Library.db;

namespace CatChecker.TestLibrary.db
{
    public class TestHANI : ITest
    {
        private int _id;
        private state _state;
        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        private TestResult _testResult;
        private TestSetup _testSetup;
        private ILogger _logger = null;

        public TestHANI()
        {
        }

        private void log(LoggerLogType.Type t, string msg)
        {
            if (_logger != null)
                _logger.log(t, msg);
        }

        public void run()
        {
            // The grid handed to the result; stays null if the query path is not reached or throws
            // before the grid is assigned.
            Object reObj = null;
            string message = "";
            try
            {
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Starting test ...");
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Category:  " + _testConfiguration.category);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# TestSetup:");
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - loginItem.pass:  ********");
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# TestID: " + _testConfiguration.testID);
                
                XMLConfParser xcp = new XMLConfParser("basisinfo", false);
                // Opens an MSSQL connection with a fixed catalog name and host, user and password
                // from configuration; a null return is treated below as a failed connection.
                IOdbcConnection odb = ODBCConFactory.createConnection(connectionType.mssql, "terequestP250", xcp.getItemById("haniDBHost"), xcp.getItemById("haniDBUser"), xcp.getItemById("haniDBPassword"));

                if (odb != null)
                {
                    // Single quotes in the host name are doubled so it stays inside the SQL string
                    // literal. The result is cast to a list of hashtables, one per row, keyed by
                    // column name; a null or differently typed result throws and becomes a
                    // warning.
                    List<Hashtable> htRet = (List<Hashtable>)odb.query("SELECT T_HANI_DATA.*, HANI_STATUS.STATUS_TXT  FROM T_HANI_DATA JOIN HANI_STATUS ON T_HANI_DATA.STATUS = HANI_STATUS.STATUS_ID WHERE NETZBEGR1 = '" + Functions.getDomainlessHost(_testSetup.hostName).ToUpper().Replace("'", "''") + "'", queryMode.hashtableList, false);
                    KeyValueDataTable dtStruct = new KeyValueDataTable();
                    // Running number shown in each record's header row, starting at 1.
                    int count = 1;
                    foreach (Hashtable ht in htRet)
                    {
                        // Each record adds 21 rows: this header, 19 field rows and a blank
                        // separator, so two records give 42 rows.
                        dtStruct.Rows.Add("HANI-Eintrag LfdNr. " + count, "");
                        // A null column value makes ToString throw; the whole test then reports a
                        // warning and no grid, since reObj is assigned only after the loop.
                        dtStruct.Rows.Add("Geräte-Hersteller", ht["HERSTELLER"].ToString());
                        dtStruct.Rows.Add("Geräte-Typ", ht["TYP"].ToString());
                        dtStruct.Rows.Add("Geräte-Modell", ht["MODELL"].ToString());
                        dtStruct.Rows.Add("Geräte-Bezeichnung", ht["BEZEICHNUNG"].ToString());
                        dtStruct.Rows.Add("Inventar-Nummer", ht["INVENTARNR"].ToString());
                        dtStruct.Rows.Add("Geräte-Seriennummer", ht["SERIENNR"].ToString());
                        dtStruct.Rows.Add("HANI-Status", ht["STATUS_TXT"].ToString());
                        dtStruct.Rows.Add("Kategorie", ht["KATEGORIE"].ToString());
                        dtStruct.Rows.Add("Unterkategorie", ht["UNTERKATEG"].ToString());
                        dtStruct.Rows.Add("Werkskennzeichen", ht["WERKS_KZ"].ToString());
                        dtStruct.Rows.Add("Gebäude", ht["GEBAEUDE"].ToString());
                        dtStruct.Rows.Add("Raum", ht["RAUM"].ToString());
                        dtStruct.Rows.Add("Nutzer", ht["NUTZERNAME"].ToString());
                        dtStruct.Rows.Add("Abteilung", ht["ABTEILUNG"].ToString());
                        dtStruct.Rows.Add("HANI-Integrationsdatum", ht["INST_DATUM"].ToString());
                        dtStruct.Rows.Add("Netzname", ht["NETZBEGR1"].ToString());
                        dtStruct.Rows.Add("MAC-Adresse", ht["NETZBEGR2"].ToString());
                        dtStruct.Rows.Add("Service KG", ht["SERVICEKG"].ToString());
                        dtStruct.Rows.Add("Letzter HANI Import", ht["LAST_IMPORT"].ToString());
                        dtStruct.Rows.Add("", "");
                        count++;
                    }

                    // Assigned even when no record matched, so the zero-match warning still
                    // carries an empty grid.
                    reObj = dtStruct;

                    // Several records for one name are flagged as a warning even though all of
                    // their data is shown.
                    if (htRet.Count > 1)
                    {
                        message = "GeräteID wurde erfolgreich abgefragt! (WARNUNG: Mehrere Datensätze in HANI)";
                        _state = state.warn;
                    }
                    else if (htRet.Count == 1)
                    {
                        message = "GeräteID wurde erfolgreich abgefragt! (1 Datensatz in HANI)";
                        _state = state.ok;
                    }
                    else
                    {
                        // Zero rows means the name is absent from the inventory; the message
                        // repeats the domainless name that was searched for.
                        message = "GeräteID konnte nicht extrahiert werden! Kein Gerät mit dem Namen '" + Functions.getDomainlessHost(_testSetup.hostName) + "' gefunden!";
                        _state = state.warn;
                    }
                }
                else
                {
                    message = "Datenbankverbindung zu hanidb.example konnte nicht aufgebaut werden!";
                    _state = state.warn;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = state.warn;
            }
            finally
            {
                // Logs the final message under category and class on every path, not only on
                // errors.
                log(LoggerLogType.Type.INFO, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + message);
                // The dataGrid type tells the consumer to read reObj as the key/value table; after
                // a failure it is null.
                _testResult = new TestResult(_id, _state, message, reObj, TestResultDataType.dataGrid);
                if (_testResult != null)
                    testDone(this, _testResult);
            }
        }

        public int id
        {
            get { return _id; }

        }

        public state state
        {
            get { return _state; }
        }

        public TestTierConfigurationEntry testConfiguration
        {
            // Also sets _id, so id is 0 until a configuration is assigned.
            set { _testConfiguration = value; _id = value.testID; }
        }

        public event testDoneEventHandler testDone;

        public TestResult testResult
        {
            get { return _testResult; }
        }

        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }

        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }

        public ILogger logger
        {
            set { _logger = value; }
        }
    }
}
