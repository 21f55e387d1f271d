/*
 * Compares a computer's directory groups against a per-client-version list of required groups and
 * reports the combination as a key/status table. run checks the optional constraint result,
 * fetches the computer's groups from ADService and looks up the client version. Only when
 * isClientVersionKnown accepts that version does it load the mustHaveGroups criteria from the
 * configuration named directory_ plus the version. Required groups come first with an OK or
 * missing status, followed by every other directory group with an empty status, all in a
 * KeyStateDataTable returned as dataGrid data. The state depends only on whether the query
 * succeeded and returned groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using CatChecker.Library.StateViewer;
using CatChecker.Library;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.Log;

using CatChecker.ServicesLibrary;
using CatChecker.conf;


namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestGroups : ITest
    {
        #region private attributes
        private int _id;

        private state _state;


        private TestResult _testResult;
        private TestSetup _testSetup;

        #region ITest member variables
        private TestTierConfigurationEntry _testConfiguration = null;
        public int id { get { return _id; } }
        public TestTierConfigurationEntry testConfiguration
        {
            
            // This caches testID into _id; it must be set before run, since both the log lines and
            // the catch block dereference it.
            set {
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        private TestResult _constraintTestResult = null;
        public TestResult constraintTestResult
        {
            set
            {
                _constraintTestResult = value;
            }
        }

        private ILogger _logger = null;
        public ILogger logger
        {
            set { _logger = value; }
        }
        #endregion


        #endregion

        /// <summary>
        /// Messages are dropped when no logger has been set.
        /// </summary>
        private void log(LoggerLogType.Type t, String msg)
        {
            if (_logger != null)
            {
                _logger.log(t, msg);
            }
        }

        public TestGroups()
        {
            
        }


        public void run()
        {
            Object o = null;
            string errText = "";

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
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + "********");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                int constraintID = _testConfiguration.constraintID;
                // The constraint is checked only when constraintID is positive and a result was
                // supplied; a non-ok constraint throws so that the catch block reports its message
                // as this test's error.
                if (constraintID > 0)
                {
                    if (_constraintTestResult != null)
                    {
                        // if a constraint has been configured.... test it !
                        if (_constraintTestResult.state != state.ok)
                        {
                            throw new Exception(_constraintTestResult.message);
                        }
                    }
                }


                ADService s = new ADService();
                // Group names are compared below with exact, case-sensitive string equality.
                List<string> list_ADGroups = s.getGroupsFromComputer(_testSetup.hostName);
                List<Hashtable> list_AppGroups = new List<Hashtable>();

                string sVersion = null;
                // Any failure of the version lookup is swallowed and leaves sVersion null, which
                // only skips the required-group comparison instead of failing the test.
                try {
                    sVersion = ACClientVersionService.getVersion(_testSetup.hostName);
                }catch(Exception) {}

                List<ConfCriteriaItem> conf_groups = null;
                if (string.IsNullOrEmpty(sVersion) == false)
                {
                    if (ACClientVersionService.isClientVersionKnown(sVersion))
                    {
                        // The configuration name is built from the version string, so version 5.2
                        // loads directory_5.2; if the parser does not initialize, conf_groups
                        // stays null.
                        XMLConfParser parser = new XMLConfParser("directory_" + sVersion, false);
                        if (parser.initialized)
                        {
                            conf_groups = parser.getCriteriaList("mustHaveGroups");
                        }
                    }
                }

                // With no required-group list, the table holds only the directory groups, each
                // with an empty status.
                if (conf_groups != null)
                {
                    Hashtable result = null;
                    foreach (ConfCriteriaItem item in conf_groups)
                    {
                        // A fresh row is created for each configured group, so duplicate
                        // configured entries produce duplicate rows.
                        result = new Hashtable();
                        result.Add("gruppe", item.Value);
                        

                        // Example: required groups A and B with directory groups B and C give rows
                        // A missing and B OK, and the loop below then adds C with an empty status.
                        if (list_ADGroups.Contains(item.Value))
                        {
                            result.Add("status", "OK");
                        }
                        else
                        {
                            result.Add("status", "FEHLT");
                        }
                        list_AppGroups.Add(result);
                    }
                }


                // Appends each directory group not already listed; because added rows join
                // list_AppGroups, a group repeated in the directory list is added only once.
                bool found = false;
                // AD Object 
                foreach (string str_ADGroup in list_ADGroups)
                {
                    found = false;
                    
                    foreach (Hashtable ht in list_AppGroups)
                    {
                        if (ht["gruppe"].ToString().Equals(str_ADGroup))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false) {
                        Hashtable result = new Hashtable();
                        result.Add("gruppe", str_ADGroup);
                        result.Add("status", "");
                        list_AppGroups.Add(result);
                    }
                }

                // Each row is key then status, in list order: configured groups in configuration
                // order, then the remaining directory groups in directory order.
                KeyStateDataTable tbl = new KeyStateDataTable();
                foreach (Hashtable results in list_AppGroups)
                {
                    tbl.Rows.Add(results["gruppe"],
                        results["status"]);
                }
                

                // The table is built either way but is attached only when the query succeeded; on
                // failure the result carries no data and has the service status as its message.
                if (s.lastQueryOK == true)
                {
                    // Zero groups is an error even though the table, which may still list missing
                    // required groups, is attached.
                    if (list_ADGroups.Count > 0)
                    {
                        _state = state.ok;
                    }
                    else
                    {
                        _state = state.error;
                    }
                    o = tbl;
                }
                else
                {
                    errText = s.lastQueryStatus;
                    _state = state.error;
                }
            }
            catch (Exception e)
            {
                errText = e.Message;
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + e.ToString());
                _state = state.error;
            }
            finally
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // dataGrid tells consumers that the data is the table, or null after a failure.
                _testResult = new TestResult(_id, _state, errText, o, TestResultDataType.dataGrid);
                if (_testResult != null)
                {
                    // The event is invoked without a null check, so a handler must be attached
                    // before run.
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
