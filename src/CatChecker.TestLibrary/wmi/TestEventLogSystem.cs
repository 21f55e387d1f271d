/*
 * Collects System event log entries from a local or remote Windows host via WMI and returns them
 * as a grid result. Before run, the caller sets testConfiguration and testSetup, plus optionally
 * logger and constraintTestResult. run aborts with an error when a configured prerequisite test
 * failed; otherwise it connects with WMIService, reads the error, warning and information switches
 * from the "eventlog" configuration, queries the System log and fills an EventLogDataTable. In
 * every case the finally block creates a TestResult and hands it to testDone subscribers.
 */
using CatChecker.Library;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.Log;
using CatChecker.Library.StateViewer;
using CatChecker.ServicesLibrary;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CatChecker.TestLibrary.wmi
{
    public class TestEventLogSystem : ITest
    {
        /// <summary>
        /// Set from testID when testConfiguration is assigned, otherwise 0.
        /// </summary>
        int _id;
        /// <summary>
        /// Remains undefined until run completes with ok or error.
        /// </summary>
        state _state = state.undefined;
        TestResult _testResult = null;
        TestSetup _testSetup = null;
        public int id { get { return _id; } }
        public TestTierConfigurationEntry testConfiguration { set { _testConfiguration = value; _id = value.testID; } }
        private TestTierConfigurationEntry _testConfiguration = null;
        public TestResult constraintTestResult { set { _constraintTestResult = value; } }
        private TestResult _constraintTestResult = null;
        public ILogger logger { set { _logger = value; } }
        private ILogger _logger = null;
        /// <summary>
        /// Skips logging entirely when no logger is assigned.
        /// </summary>
        private void log(LoggerLogType.Type t, string msg) { if (_logger != null) _logger.log(t, msg); }

        public TestEventLogSystem()
        {
        }
        /// <summary>
        /// Depends on testConfiguration and testSetup being set; exceptions inside the try are
        /// turned into an error result.
        /// </summary>
        public void run()
        {
            object _content = null;
            string _message = "";

            try
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Starting test ...");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestSetup:");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                // A fixed mask stands in for the password, so the real one never reaches the log.
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + "********");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                // constraintID above zero ties this test to another one. A supplied result that is
                // not ok is rethrown as an exception carrying its message, making this test fail
                // with that text. A null constraint result does not block the run.
                if (_testConfiguration.constraintID > 0)
                {
                    if (_constraintTestResult != null && _constraintTestResult.state != state.ok) throw new Exception(_constraintTestResult.message);
                }

                LoginItem windowsAccount = _testSetup.loginItem;

                WMIService _wmiS = new WMIService(_testSetup.hostName);

                // Only a non-empty user name causes the login item to be handed to the service.
                if (!String.IsNullOrEmpty(windowsAccount.user)) { _wmiS.loginItem = windowsAccount; }
                // connectLocal mirrors connectRemote inverted.
                if (_testSetup.connectRemote)
                {
                    _wmiS.connectLocal = false;
                }
                else
                {
                    _wmiS.connectLocal = true;
                }
                _wmiS.connect();

                List<Hashtable> _result = new List<Hashtable>();
                // A connection failure yields an error result carrying the service's
                // connectionError text, without any exception.
                if (_wmiS.isConnected)
                {
                    XMLConfParser _xcp = new XMLConfParser("eventlog", false);
                    // The matching filter entry is the one whose logFileType equals the System
                    // enum name; when none exists, the defaults below apply.
                    Hashtable _eventTypeFilter = _xcp.getNonvalueItem("logFileType", WMIService.eventLogType.System.ToString());
                    // By default errors and warnings are included and information events are
                    // excluded.
                    bool _showError = true, _showWarning = true, _showInformation = false;
                    if (_eventTypeFilter != null)
                    {
                        // Empty or missing entries leave the default in place. Set values go
                        // through Convert.ToBoolean, which accepts "true"/"false" in any case and
                        // throws for other text, ending the test in error.
                        if (_eventTypeFilter.ContainsKey("showError") && !_eventTypeFilter["showError"].Equals(""))
                        {
                            _showError = Convert.ToBoolean(_eventTypeFilter["showError"]);
                        }
                        if (_eventTypeFilter.ContainsKey("showWarning") && !_eventTypeFilter["showWarning"].Equals(""))
                        {
                            _showWarning = Convert.ToBoolean(_eventTypeFilter["showWarning"]);
                        }
                        if (_eventTypeFilter.ContainsKey("showInformation") && !_eventTypeFilter["showInformation"].Equals(""))
                        {
                            _showInformation = Convert.ToBoolean(_eventTypeFilter["showInformation"]);
                        }
                    }
                    // getEventLog expects warning first, then error, then information.
                    _result = _wmiS.getEventLog(WMIService.eventLogType.System, _showWarning, _showError, _showInformation);

                    EventLogDataTable _eventLogTable = new EventLogDataTable();
                    log(LoggerLogType.Type.INFO, "#TestEventLogSystem#: " + _result.Count + " items found.");
                    foreach (Hashtable _item in _result)
                    {
                        // Type, TimeGenerated, SourceName, EventCode and EventIdentifier are
                        // required because ToString is called on them. Message and CategoryString
                        // may be null, since Convert.ToString returns an empty string for null.
                        // TimeGenerated is converted from WMI date text to a date.
                        _eventLogTable.Rows.Add(new object[] { 
                            _item["Type"].ToString(), 
                            Functions.WMIDateStringToDate(_item["TimeGenerated"].ToString()),
                            _item["SourceName"].ToString(),
                            _item["EventCode"].ToString(),
                            _item["EventIdentifier"].ToString(),
                            Convert.ToString(_item["Message"]),
                            Convert.ToString(_item["CategoryString"])
                        });
                    }
                    _content = _eventLogTable;
                    // Zero matches still count as ok, giving "0 Logeinträge gefunden.".
                    _message = _result.Count + " Logeinträge gefunden.";
                    _state = state.ok;
                }
                else
                {
                    _message = _wmiS.connectionError;
                    _state = state.error;
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
                // Logs at ERROR level, prefixed with category and test class, followed by the
                // exception's full text.
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = state.error;
            }
            finally
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // Executed on every path; _content is null unless the table was filled.
                _testResult = new TestResult(_id, _state, _message, _content, TestResultDataType.dataGrid);
                if (_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }
        public state state { get { return _state; } }
        public event testDoneEventHandler testDone;
        public TestResult testResult { get { return _testResult; } }
        public TestSetup testSetup { set { _testSetup = value; } }
    }
}
