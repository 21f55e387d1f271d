/*
 * Lists the installed programs that WMIService.getSCCMAddRemProgrammsList reports for a host,
 * using the same test protocol. The caller sets testConfiguration and testSetup, and optionally
 * logger and constraintTestResult, subscribes to testDone, and then calls run. run connects the
 * service locally or remotely and turns each returned hashtable into a row of an
 * InstalledSoftwareDataTable. Null fields become empty strings, so sparse entries still give rows.
 * The table becomes the dataGrid payload of a TestResult, which is built and raised through
 * testDone on every path.
 */
using System;
using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.ServicesLibrary;
using System.Collections;
using CatChecker.Library.StateViewer;
using CatChecker.Library.CatCheckerDataSet;
using System.Collections.Generic;
namespace CatChecker.TestLibrary.wmi
{
    public class TestSCCMInstalledSoftware : ITest
    {
        #region "Interface members"
        private int _id;
        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        private ILogger _logger = null;
        private state _state;

        public int id
        {
            get { return _id; }
        }

        // Storage to _testConfiguration during log process used within log
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                // id is only set here, so it reads 0 until a configuration is assigned.
                _id = value.testID;
            }
        }
        public TestResult constraintTestResult
        {
            set
            {
                // Result of the prerequisite test; run reads it only when constraintID is above
                // zero.
                _constraintTestResult = value;
            }
        }
        public ILogger logger
        {
            set
            {
                _logger = value;
            }
        }

        /// <summary>
        /// Writes a log via ILogger
        /// </summary>
        /// <param name="t">type of the log entry</param>
        /// <param name="msg">message of the entry</param>
        private void log(LoggerLogType.Type t, string msg)
        {
            // Without a logger every log call is skipped.
            if (_logger != null)
                _logger.log(t, msg);
        }


        // Run the test

        ///
        /// <summary>Executes the test</summary>
        ///
        public void run()
        {
            // Stays null unless the connection succeeds and all rows are added, so a failed run
            // carries no table.
            object testResultObject = null;
            string resultMessage = "";

            LoginItem loginItem;
            WMIService wmiService;
            List<Hashtable> wmiResultList;
            try
            {
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Starting test ...");
                // testConfiguration and testSetup must both be set before run, since they are
                // dereferenced here and again in the catch block.
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestSetup:");
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.pass:  ********");
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                // A prerequisite that is not ok aborts the test: its message is thrown, caught
                // below, and reported as this test's error. A null prerequisite result or a
                // constraintID of 0 lets the run go ahead.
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

                loginItem = _testSetup.loginItem;
                wmiService = new WMIService(_testSetup.hostName);
                // Credentials are assigned only when the user name is non-empty.
                if (!String.IsNullOrEmpty(loginItem.user))
                {
                    wmiService.loginItem = loginItem;
                }

                // connectLocal is the inverse of the setup's connectRemote flag.
                if (_testSetup.connectRemote)
                {
                    wmiService.connectLocal = false;
                }
                else
                {
                    wmiService.connectLocal = true;
                }

                wmiService.connect();
                wmiResultList = new List<Hashtable>();
                // Only a connected service is queried; otherwise the else branch reports the
                // service's error text.
                if (wmiService.isConnected)
                {
                    wmiResultList = wmiService.getSCCMAddRemProgrammsList();

                    InstalledSoftwareDataTable ausgabeTabelle = new InstalledSoftwareDataTable();
                    log(LoggerLogType.Type.DEBUG, "#TestSCCMInstalledSoftware#: " + wmiResultList.Count + " items found.");

                    foreach (Hashtable item in wmiResultList)
                    {
                        // A missing or null Publisher becomes an empty string instead of making
                        // ToString throw, so one sparse entry cannot fail the whole test. The same
                        // pattern follows for DisplayName, Version and ProdID.
                        string Publisher = null;
                        if (item["Publisher"] == null)
                        {
                            Publisher = "";
                        }
                        else
                        {
                            Publisher = item["Publisher"].ToString();
                        }

                        string DisplayName = null;
                        if (item["DisplayName"] == null)
                        {
                            DisplayName = "";
                        }
                        else
                        {
                            DisplayName = item["DisplayName"].ToString();
                        }

                        string Version = null;
                        if (item["Version"] == null)
                        {
                            Version = "";
                        }
                        else
                        {
                            Version = item["Version"].ToString();
                        }

                        string ProdID = null;
                        if (item["ProdID"] == null)
                        {
                            ProdID = "";
                        }
                        else
                        {
                            ProdID = item["ProdID"].ToString();
                        }

                        // Rows.Add fills columns by position, so DisplayName, ProdID, Publisher
                        // and Version must stay in the table's column order. Reordering these
                        // arguments would put values under the wrong columns.
                        ausgabeTabelle.Rows.Add(
                            DisplayName,
                            ProdID,
                            Publisher,
                            Version
                        );

                    }

                    testResultObject = ausgabeTabelle;
                    // The count equals the number of rows, because every list entry adds exactly
                    // one row; for example, 40 entries give "40 Updates/Patches im System
                    // gefunden".
                    resultMessage = wmiResultList.Count + " Updates/Patches im System gefunden";
                    _state = state.ok;
                }
                else
                {
                    // On connection failure only the service's error text is reported, and the
                    // payload stays null.
                    resultMessage = wmiService.connectionError;
                    _state = state.error;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a thrown prerequisite message, becomes the result
                // message, while the full exception text goes to the error log.
                resultMessage = ex.Message;
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = state.error;
            }
            finally
            {
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Test beendet...");
                // Runs on success, on connection failure and after an exception, so each run ends
                // with one new TestResult and one testDone raise carrying it.
                _testResult = new TestResult(_id, _state, resultMessage, testResultObject, TestResultDataType.dataGrid);
                if (_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }

        /// <summary>read-only property returning the state of the test
        ///
        /// </summary>
        ///
        public state state
        {
            // Holds the outcome of the most recent run.
            get
            {
                return _state;
            }
        }

        /// <summary>handler called when the test is done</summary>
        ///
        public event testDoneEventHandler testDone;


        /// <summary>read-only property returning the result of the test
        ///
        /// </summary>
        ///
        private TestResult _testResult;
        /// <summary>
        /// Null until run has finished once.
        /// </summary>
        public TestResult testResult
        {
            get
            {
                return _testResult;
            }
        }


        /// <summary>storage of the testsetup used for the test
        ///
        /// </summary>
        ///
        private TestSetup _testSetup;
        public TestSetup testSetup
        {
            set
            {
                _testSetup = value;
            }
        }
        #endregion
    }
}
