/*
 * Reads a computer's system configuration over WMI as an ITest. The caller sets testConfiguration
 * and testSetup, and optionally logger and constraintTestResult, then calls run. run checks the
 * prerequisite test and sets up a WMIService for the host with optional credentials in local or
 * remote mode. It then connects and turns the returned key/value pairs into a table, stored in a
 * Hashtable under COMPUTER_SYSTEM_CONF_DATA. A failed connection gives an error result without an
 * exception, and any exception also ends as an error result. In every case run builds a hashTable
 * TestResult and raises testDone with it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Principal;

using System.Management;

using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.Library.StateViewer;

using CatChecker.ServicesLibrary;

namespace CatChecker.TestLibrary.wmi
{
    /// <summary>
    /// Testet die Computersystemkonfiguration
    /// </summary>
    public class TestComputerSystemConf : ITest
    {
        /// <summary>
        /// Key under which the result Hashtable holds the configuration table; consumers look the
        /// table up by this name.
        /// </summary>
        public const string COMPUTER_SYSTEM_CONF_DATA = "computerSystemConfData";

        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        private int _id;
        private ILogger _logger = null;
        private state _state;
        private TestResult _testResult;
        private TestSetup _testSetup;

        /// <summary>
        /// Empty CTOR
        /// </summary>
        public TestComputerSystemConf()
        {
        }

        #region ITest Members

        public int id
        {
            get { return _id; }
        }
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                // Keeps id in step with the configuration, so the TestResult carries the
                // configured test ID.
                _id = value.testID;
            }
        }

        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }
        public ILogger logger
        {
            set { this._logger = value; }
        }

        private void log(LoggerLogType.Type t, string msg)
        {
            // Logging is optional; without a logger every log call is dropped.
            if (this._logger == null)
            {
                return;
            }

            this._logger.log(t, msg);
        }

        /// <summary>
        /// main()-Methode, die das Testen initiiert
        /// </summary>
        public void run()
        {
            // Created up front so the result always carries a Hashtable; it stays empty when the
            // connection fails or an exception occurs.
            Hashtable data = new Hashtable();
            string message = "";
            try
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Starting test ...");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID:    " + this._testConfiguration.testID);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Category:  " + this._testConfiguration.category);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Class:     " + this._testConfiguration.testClass);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestSetup:");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - connectRemote:   " + this._testSetup.connectRemote);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - hostName:        " + this._testSetup.hostName);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.user:  " + this._testSetup.loginItem.user);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.domain:" + this._testSetup.loginItem.domain);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + (string.IsNullOrEmpty(this._testSetup.loginItem.pass) ? "" : "********"));
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);
                // When a prerequisite test was supplied and did not end ok, throwing here routes
                // to the catch, so this test reports error with that test's message; a missing
                // constraint result lets the test run.
                if (_testConfiguration.constraintID > 0)
                {
                    if (_constraintTestResult != null)
                    {
                        if (_constraintTestResult.state != state.ok)
                        {
                            throw new Exception(_constraintTestResult.message);
                        }
                    }
                }

                LoginItem loginItem = this._testSetup.loginItem;
                WMIService wmiService = new WMIService(this._testSetup.hostName);
                // Credentials are passed only when a user name is set; a blank user leaves
                // wmiService.loginItem unassigned.
                if (!string.IsNullOrEmpty(loginItem.user))
                {
                    wmiService.loginItem = loginItem;
                }
                // connectLocal is the inverse of connectRemote.
                if (this._testSetup.connectRemote)
                {
                    wmiService.connectLocal = false;
                }
                else
                {
                    wmiService.connectLocal = true;
                }
                wmiService.connect();
                SortedList<string, object> ds = new SortedList<string, object>();
                // A failed connect does not throw; it shows up here as isConnected being false and
                // is reported through the message instead.
                if (wmiService.isConnected)
                {
                    ds = wmiService.getComputerSystemSet();
                    CatCheckerDataSet.KeyValueDataTable tbl = new CatCheckerDataSet.KeyValueDataTable();
                    // A SortedList enumerates in key order, so the table rows come out sorted by
                    // property name.
                    foreach (KeyValuePair<string, object> item in ds)
                    {
                        tbl.Rows.Add(item.Key, item.Value);
                    }
                    data.Add(COMPUTER_SYSTEM_CONF_DATA, tbl);

                    message = "WMI Service erreichbar";
                    this._state = state.ok;
                }
                else
                {
                    // Combines WMIService's connection error with the name of the Windows account
                    // the process runs under, showing under whose identity the connection was
                    // tried.
                    message = wmiService.connectionError + " - " + WindowsIdentity.GetCurrent().Name;
                    this._state = state.error;
                }
            }
            catch (Exception ex)
            {
                // Unlike the registry test, the raw exception message is reported without a
                // prefix.
                message = ex.Message;
                log(LoggerLogType.Type.ERROR, "#" + this._testConfiguration.category + "." + this._testConfiguration.testClass + " " + ex.ToString());
                _state = state.error;
            }
            finally
            {
                this.log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Test beendet...");
                // Built in finally so that success, a failed connection and an exception all
                // produce a result and notify testDone.
                _testResult = new TestResult(this._id, this._state, message, data, TestResultDataType.hashTable);
                if (_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }        
        public state state
        {
            get { return this._state; }
        }
        public event testDoneEventHandler testDone;
        public TestResult testResult
        {
            get { return _testResult; }
        }
        public TestSetup testSetup
        {
            set { this._testSetup = value; }
        }
        #endregion
    }
}
