/*
 * Lists the user profiles found on a target computer as an ITest. The caller sets
 * testConfiguration and testSetup, and optionally logger and constraintTestResult, then calls run.
 * run logs the setup and stops early when a prerequisite test did not end ok. Otherwise it may
 * impersonate the configured login, asks RegistryService for the host's logged-on profiles, and
 * copies each profile's name and type into a key/value table. On every path run builds a dataGrid
 * TestResult and raises testDone, so the result reaches the caller through the event rather than a
 * return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CatChecker.ServicesLibrary;
using CatChecker.Library;
using CatChecker.Library.StateViewer;

namespace CatChecker.TestLibrary.registry
{
    #region TestUserProfile

    /// <summary>
    /// Ermittelt die angemeldeten User Profile eines Computers
    /// </summary>
    public class TestUserProfile : ITest
    {
        /// <summary>
        /// Null until testConfiguration is assigned; run reads testID, category and testClass from
        /// it, including in its catch block, so it must be set before run is called.
        /// </summary>
        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        /// <summary>
        /// Copied from testConfiguration.testID by the setter and stamped into the TestResult, so
        /// id reads 0 until a configuration is assigned.
        /// </summary>
        private int _id;
        private Log.ILogger _logger = null;
        private state _state;
        private TestResult _testResult;
        private TestSetup _testSetup;

        public TestUserProfile()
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
                _id = value.testID;
            }
        }

        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }
        public Log.ILogger logger
        {
            set { this._logger = value; }
        }

        private void log(Log.LoggerLogType.Type t, string msg)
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
            Object data = null;
            string message = "";
            try
            {
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Starting test ...");
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category);
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestSetup:");
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                // Only asterisks are written, never the password itself, and nothing at all when
                // no password is set.
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + (string.IsNullOrEmpty(_testSetup.loginItem.pass) ? "" : "********"));
                log(Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);
                // A test with constraintID > 0 depends on an earlier test. If that test's result
                // was supplied and its state is not ok, the throw jumps to the catch, so this test
                // reports error with "Fehler: " plus the prerequisite's message. A missing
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


                ImpersonationService impersonationService = new ImpersonationService();
                // Impersonation only happens for remote connections with both user and password
                // filled in; otherwise the registry is read under the process's own account.
                if (_testSetup.connectRemote && !string.IsNullOrEmpty(_testSetup.loginItem.user) && !string.IsNullOrEmpty(_testSetup.loginItem.pass))
                {
                    impersonationService.loginItem = _testSetup.loginItem;
                    impersonationService.impersonateToLoginItem();
                }

                log(Log.LoggerLogType.Type.INFO, "#TestUserProfile#: searching computer for profiles...");
                List<Hashtable> profiles = RegistryService.getLoggedOnUsersFromComputer(_testSetup.hostName);

                log(Log.LoggerLogType.Type.INFO, "#TestUserProfile#: " + profiles.Count.ToString() + " items found.");
                CatCheckerDataSet.KeyValueDataTable dataTable = new CatCheckerDataSet.KeyValueDataTable();
                foreach (Hashtable profile in profiles)
                {
                    // Each profile becomes one row: its "name" entry as key and its "profileType"
                    // entry as value.
                    dataTable.Rows.Add(profile["name"], profile["profileType"]);
                }
                // For example, three profiles give "3 User Profile gefunden."
                message = profiles.Count.ToString() + " User Profile gefunden.";
                this._state = state.ok;
                data = dataTable;
            }
            catch (Exception ex)
            {
                // data stays null on this path, so an error result carries no table.
                message = "Fehler: " + ex.Message;
                log(Log.LoggerLogType.Type.ERROR, "#" + this._testConfiguration.category + "." + this._testConfiguration.testClass + " " + ex.ToString());
                _state = state.error;
            }
            finally
            {
                this.log(Log.LoggerLogType.Type.INFO, "#" + GetType().Name + "# Test beendet...");
                // Built in finally so that both the success path and the error path produce a
                // result and notify testDone.
                _testResult = new TestResult(this._id, this._state, message, data, TestResultDataType.dataGrid);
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
    #endregion
}
