/*
 * Reads the scheduled SCCM software installations of one host over WMI and reports them as a data
 * grid result. The hosting code assigns testConfiguration, testSetup, logger and optionally
 * constraintTestResult before calling run and handling testDone. run logs the setup, fails early
 * when a configured prerequisite did not pass, and connects through WMIService. It requests
 * impersonation for remote logins that carry full credentials, then turns each returned Hashtable
 * into a typed DataTable row. Its finally block packs _id, _state, the message and the table into
 * a TestResult and raises testDone.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using CatChecker.Library;
using CatChecker.Library.Log;

using CatChecker.ServicesLibrary;

namespace CatChecker.TestLibrary.wmi
{
    public class TestSCCMSoftwareScheduledInstallations : ITest
    {
        #region Interface-Properties
        private int _id;
        /// <summary>
        /// Taken from testID when the configuration is assigned; it is 0 before that.
        /// </summary>
        public int id
        {
            get { return _id; }
        }

        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;

        /// <summary>
        /// Stays undefined until run finishes, then holds ok or error for the state property to
        /// report.
        /// </summary>
        private StateViewer.state _state = StateViewer.state.undefined;

        private CatChecker.Library.Log.ILogger _logger = null;

        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                this._id = value.testID;
            }
        }

        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }

        public CatChecker.Library.Log.ILogger logger
        {
            set { _logger = value; }
        }


        /// <summary>
        /// Logging is optional: without an assigned logger, messages are dropped.
        /// </summary>
        private void log(LoggerLogType.Type t, string msg)
        {
            if (_logger != null)
            {
                _logger.log(t, msg);
            }
        }

        public event testDoneEventHandler testDone;

        public StateViewer.state state
        {
            get { return _state; }
        }


        TestResult _testResult = null;

        public TestResult testResult
        {
            get { return _testResult; }
        }

        TestSetup _testSetup = null;

        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }
        #endregion

        public TestSCCMSoftwareScheduledInstallations()
            : base()
        {

        }

        public void run()
        {
            string message = "";
            object testResultOutput = null;

            try
            {
                // The setup is dereferenced for logging, so testConfiguration and testSetup with a
                // loginItem must be set before run. The password appears only as a mask.
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# Starting test ...");

                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "TestID:    " + _testConfiguration.testID);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "Category:  " + _testConfiguration.category);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "Class:     " + _testConfiguration.testClass);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "TestSetup:");
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "- connectRemote:   " + _testSetup.connectRemote);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "- hostName:        " + _testSetup.hostName);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "- loginItem.user:  " + _testSetup.loginItem.user);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "- loginItem.domain:" + _testSetup.loginItem.domain);
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# " + "- loginItem.pass:  " + "********");
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# TestID: " + _testConfiguration.testID);

                // When the configuration names a constraint and its result was supplied, a non-ok
                // prerequisite is raised as an exception. The catch block then reports its message
                // with state error. A missing result does not block the test.
                if (_testConfiguration.constraintID > 0)
                {
                    if (_constraintTestResult != null)
                    {
                        if (_constraintTestResult.state != CatChecker.Library.StateViewer.state.ok)
                        {
                            throw new Exception(_constraintTestResult.message);
                        }
                    }
                }

                LoginItem loginItem = _testSetup.loginItem;

                WMIService wmiService = new WMIService(_testSetup.hostName);

                // An empty user name leaves the WMI service without a loginItem.
                if (!string.IsNullOrEmpty(loginItem.user))
                {
                    wmiService.loginItem = loginItem;
                }

                if (_testSetup.connectRemote)
                {
                    wmiService.connectLocal = false;
                }
                else
                {
                    wmiService.connectLocal = true;
                }

                wmiService.connect();

                List<Hashtable> schedules = new List<Hashtable>();

                if (wmiService.isConnected)
                {
                    // Connect
                    ImpersonationService impersonationService = new ImpersonationService();
                    // Impersonation is requested only for a remote connection that has both a user
                    // and a password. It happens after the WMI connect and before the schedule
                    // query. For local or credential-less runs, the created service is left
                    // unused.
                    if (_testSetup.connectRemote == true &&
                        !string.IsNullOrEmpty(_testSetup.loginItem.user) &&
                        !string.IsNullOrEmpty(_testSetup.loginItem.pass))
                    {
                        impersonationService.loginItem = _testSetup.loginItem;
                        impersonationService.impersonateToLoginItem();
                    }

                    // Test
                    schedules = wmiService.getSCCMScheduledItemsList();

                    // Result
                    CatCheckerDataSet.ScheduledInstallationsDataTable t = new CatCheckerDataSet.ScheduledInstallationsDataTable();

                    log(LoggerLogType.Type.DEBUG, "#TestSCCMSoftwareScheduledInstallations#: " + schedules.Count + " items found.");

                    foreach (Hashtable os in schedules)
                    {
                        // Positional values must follow the column order of
                        // ScheduledInstallationsDataTable. A key missing from an entry's Hashtable
                        // reads as null.
                        t.Rows.Add(os["AdvertisementID"], os["PackageID"], os["PackageName"], os["StartTime"], os["FailureCode"], os["FailureReason"], os["Success"]);
                    }

                    testResultOutput = t;
                    // For example, 5 entries give "5 Schedules im System gefunden". An empty list
                    // still counts as ok, with 0.
                    message = schedules.Count + " Schedules im System gefunden";
                    _state = CatChecker.Library.StateViewer.state.ok;
                }
                else
                {
                    // A failed connection reports connectionError with state error and no output
                    // table.
                    message = wmiService.connectionError;
                    _state = CatChecker.Library.StateViewer.state.error;
                }

            }
            catch (Exception ex)
            {
                message = ex.Message;

                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());

                _state = CatChecker.Library.StateViewer.state.error;
            }
            finally
            {
                log(LoggerLogType.Type.DEBUG, "#" + GetType().Name + "# Test beendet...");

                // Runs on every path, including caught exceptions, so testDone is raised with
                // either the table or null as output.
                _testResult = new TestResult(_id, _state, message, testResultOutput, TestResultDataType.dataGrid);

                if(_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }
    }
}
