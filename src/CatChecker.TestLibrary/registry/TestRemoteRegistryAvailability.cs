/*
 * Checks whether a host's remote registry service can be used and the machine-level hive opened on
 * it. After the same setup properties and prerequisite check as the other registry tests, run asks
 * RegistryService for an error text and continues only when that text is empty. It then optionally
 * impersonates, opens the local-machine hive on the host and tries to open the environment subkey;
 * opening it counts as success. The result always carries an empty Hashtable, so consumers read
 * the outcome only from state and message, and it is published through testResult and testDone.
 */
using System;
using System.Collections;
using CatChecker.Library.StateViewer;
using Microsoft.Win32;
using CatChecker.Library.Log;

namespace CatChecker.TestLibrary.registry
{
    public class TestRemoteRegistryAvailability : ITest
    {
        #region [ - Test - ]

        /// <summary>
        /// Id reported in the result; it is set only by the testConfiguration setter.
        /// </summary>
        private int _id;

        public int id
        {
            get { return _id; }
        }

        /// <summary>
        /// Copies the configuration's testID into _id, so a null entry throws here.
        /// </summary>
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        /// <summary>
        /// Prerequisite result; run checks it only when constraintID is greater than 0.
        /// </summary>
        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }

        public CatChecker.Library.Log.ILogger logger
        {
            set { _logger = value; }
        }

        /// <summary>
        /// Messages are dropped when no logger is set.
        /// </summary>
        private void log(LoggerLogType.Type t, string msg)
        {
            if (_logger != null)
            {
                _logger.log(t, msg);
            }
        }

        public void run()
        {
            // This Hashtable is never filled, so the result's payload is always empty.
            Hashtable value = new Hashtable();
            string message = "";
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
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + (string.IsNullOrEmpty(_testSetup.loginItem.pass) ? "" : "********"));
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);
                // A prerequisite that is not ok throws with its message, which the catch records
                // as this test's error.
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
                // An empty or null return means the service check passed; any other text is shown
                // after the Fehler prefix as the failure reason.
                string LastError = ServicesLibrary.RegistryService.checkRemoteRegistryService(_testSetup.hostName, _testSetup.loginItem, _testSetup.connectRemote);
                if (string.IsNullOrEmpty(LastError))
                {
                    ServicesLibrary.ImpersonationService imp = new ServicesLibrary.ImpersonationService();
                    // Impersonation applies only to remote connections that have both a user and a
                    // password.
                    if (_testSetup.connectRemote && !string.IsNullOrEmpty(_testSetup.loginItem.user) && !string.IsNullOrEmpty(_testSetup.loginItem.pass))
                    {
                        imp.loginItem = _testSetup.loginItem;
                        imp.impersonateToLoginItem();
                    }

                    RegistryKey remote = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, _testSetup.hostName);
                    // A null key is turned into an exception so the catch records an error; an
                    // exception without a message gives the default exception text as the result
                    // message.
                    if (remote == null)
                    {
                        throw new Exception();
                    }
                    RegistryKey service = remote.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment\\");
                    // Success means only that this subkey could be opened; no value read from it
                    // decides the state.
                    if (service != null)
                    {
                        object value2 = service.GetValue("ASAPVER");
                        message = "Registry Verbindung <ok>";
                        _state = CatChecker.Library.StateViewer.state.ok;
                    } else
                    {
                        message = "Keine Daten vorhanden";
                        _state = CatChecker.Library.StateViewer.state.error;
                    }
                    // The subkey is closed only if it was opened, and the hive key is closed after
                    // it.
                    if (service != null)
                    {
                        service.Close();
                    }
                    remote.Close();

                } else
                {
                    // The error text from RegistryService becomes the message, and the registry is
                    // not touched.
                    message = "Fehler: " + LastError;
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
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // Built in finally so every path, including exceptions, produces a result and
                // notifies listeners.
                _testResult = new TestResult(_id, _state, message, value, TestResultDataType.hashTable);
                if (testDone != null)
                {
                    testDone(this, _testResult);
                }
            }
        }

        /// <summary>
        /// Outcome of the last run, read through state.
        /// </summary>
        private CatChecker.Library.StateViewer.state _state;

        public CatChecker.Library.StateViewer.state state
        {
            get { return _state; }
        }

        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        private CatChecker.Library.Log.ILogger _logger = null;

        /// <summary>
        /// Raised at the end of run with the result stored in testResult.
        /// </summary>
        public event testDoneEventHandler testDone;

        private TestResult _testResult;
        private TestSetup _testSetup;

        public TestResult testResult
        {
            get { return _testResult; }
        }

        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }
        #endregion
    }
}
