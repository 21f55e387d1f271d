/*
 * Runs a WMI-based check of a host's disk setup as one pluggable test. The caller sets
 * testConfiguration and testSetup, and optionally logger and constraintTestResult, subscribes to
 * testDone, and then calls run. run connects a WMIService locally or remotely, reads a list of
 * disk key/value pairs and the free space of the system partition, and packs them into a hashtable
 * payload. The free-space number is also graded into a state entry through XMLConfParser. run
 * always ends by building a TestResult and raising testDone, after which the state and testResult
 * properties expose the outcome.
 */
using System;
using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.ServicesLibrary;
using System.Collections;
using System.Collections.Generic;
using CatChecker.Library.StateViewer;
using CatChecker.Library.CatCheckerDataSet;
using System.Security.Principal;

namespace CatChecker.TestLibrary.wmi
{
    public class TestHardDiscConf : ITest
    {
        #region Konstanten
        /// <summary>
        /// Keys of the result hashtable. Consumers look entries up by these exact strings, and
        /// FREE_SYSTEM_PARTITION_SPACE is also the property name handed to checkStateProperty.
        /// </summary>
        public const string FREE_SYSTEM_PARTITION_SPACE_STATE = "freeSystemPartitionSpaceState";
        public const string FREE_SYSTEM_PARTITION_SPACE = "freeSystemPartitionSpace";

        /// <summary>
        /// Key of the KeyValueDataTable that holds the disk entries.
        /// </summary>
        public const string HARDDISK_CONF_DATA = "computerSystemConfData";

        #endregion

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
                // id is only filled here, so it reads 0 until a configuration is assigned.
                _id = value.testID;
            }
        }
        public TestResult constraintTestResult
        {
            set
            {
                // Result of the test this one depends on; run reads it only when the configuration
                // has a constraintID above zero.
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
            // Logging is optional: without a logger every call is skipped.
            if (_logger != null)
                _logger.log(t, msg);
        }


        // Run the test

        ///
        /// <summary>Executes the test</summary>
        ///
        public void run()
        {
            // Filled only when the connection succeeds and every value has been read. It is passed
            // to TestResult on every path, so a failed run hands consumers an empty hashtable
            // rather than null.
            Hashtable testResultHashTable = new Hashtable();
            string resultMessage = "";
            LoginItem loginItem;
            WMIService wmiService;
            List<DictionaryEntry> hddList;
            string freeSystemPartitionSpace;
            double freeSpaceGB;
            try
            {
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Starting test ...");
                // run needs testConfiguration and testSetup set beforehand, because both are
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

                // A failed prerequisite aborts the test: the thrown message goes to the catch
                // block, so this test reports error with the prerequisite's text. A constraintID
                // of 0 or a null prerequisite result lets the test run.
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
                // Credentials are handed to the service only when a user name is present; with an
                // empty or null user the service's loginItem is not assigned.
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
                // These defaults keep the variables assigned when the connection fails; only the
                // connected branch reads them.
                hddList = new List<DictionaryEntry>();
                freeSystemPartitionSpace = "";
                if (wmiService.isConnected)
                {
                    hddList = wmiService.getHardDiskSet();
                    freeSystemPartitionSpace = wmiService.getFreeSystemPartitionSpace();
                    // Takes the text before the first space as the number, so a value such as
                    // "37.5 GB" gives 37.5; Double.Parse follows the current culture's decimal
                    // separator. Without a space, IndexOf returns -1 and Substring throws, and the
                    // catch reports error. The hashtable stays empty in that case, because it is
                    // filled only after this line.
                    freeSpaceGB = Double.Parse(freeSystemPartitionSpace.Substring(0, freeSystemPartitionSpace.IndexOf(' ')));

                    
                    // Each disk entry becomes one key/value row, in the order the service returned
                    // them.
                    KeyValueDataTable hddDataTable = new KeyValueDataTable();
                    foreach (DictionaryEntry hdd in hddList)
                    {
                        hddDataTable.Rows.Add(hdd.Key, hdd.Value);
                    }

                    resultMessage = "WMI Service erreichbar";
                    testResultHashTable.Add(HARDDISK_CONF_DATA, hddDataTable);
                    XMLConfParser xmlConf = new XMLConfParser("basisinfo", true);

                    // The numeric gigabyte value is graded against the basisinfo configuration,
                    // while the original text with its unit is stored under its own key for
                    // display.
                    testResultHashTable.Add(FREE_SYSTEM_PARTITION_SPACE_STATE, xmlConf.checkStateProperty(FREE_SYSTEM_PARTITION_SPACE, freeSpaceGB));
                    testResultHashTable.Add(FREE_SYSTEM_PARTITION_SPACE, freeSystemPartitionSpace);

                    _state = state.ok;                    
                }
                else
                {
                    // Appending the name of the Windows account this process runs as shows which
                    // identity the connection was tried under.
                    resultMessage = wmiService.connectionError + " - " + WindowsIdentity.GetCurrent().Name;
                    _state = state.error;
                }                
            }
            catch(Exception ex)
            {
                resultMessage = ex.Message;
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = state.error;
            }
            finally
            {
                log(LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Test beendet...");
                // The finally block runs on success, on connection failure and after a caught
                // exception, so each call to run ends with a new TestResult and one testDone raise
                // carrying it.
                _testResult = new TestResult(_id, _state, resultMessage, testResultHashTable, TestResultDataType.hashTable);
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
