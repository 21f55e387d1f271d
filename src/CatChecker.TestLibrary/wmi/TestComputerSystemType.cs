/*
 * Checks that the computer-system type reported over WMI agrees with a letter in the host name. A
 * caller sets testConfiguration and testSetup, and optionally logger and constraintTestResult,
 * then calls run. run may stop early when a dependency failed. Otherwise it connects a WMIService,
 * compares the seventh host-name character with the WMI type and maps the outcome to ok, warn or
 * error. On every path the finally block builds the TestResult and raises testDone once.
 */
using System;
using System.Collections;
using CatChecker.Library;
using CatChecker.ServicesLibrary;
using TestState = CatChecker.Library.StateViewer.state;

namespace CatChecker.TestLibrary.wmi
{
    /// <summary>
    /// Dieser Test/Check ist dafür zuständig zu prüfen ob Desktop oder Laptop konfiguriert ist.
    /// </summary>
    public class TestComputerSystemType : ITest
    {
        /// <summary>
        /// Copied from testConfiguration.testID when that property is set; it stays 0 until then.
        /// </summary>
        private int _id;
        /// <summary>
        /// Every path through run writes it, including the catch; before the first run it holds the
        /// enum's default value.
        /// </summary>
        private TestState _state;

        public int id
        {
            get { return this._id; }
        }
        public TestTierConfigurationEntry testConfiguration
        {
            // Setting the configuration also fixes the id, so id and the id inside the TestResult
            // follow the last configuration assigned.
            set
            {
                _testConfiguration = value;
                _id = value.testID;
            }
        }
        /// <summary>
        /// run consults this only when the configuration's constraintID is positive; a null value
        /// lets the test proceed.
        /// </summary>
        public TestResult constraintTestResult
        {
            set
            {
                _constraintTestResult = value;
            }
        }
        public CatChecker.Library.Log.ILogger logger
        {
            set
            {
                this._logger = value;
            }
        }

        /// <summary>
        /// Drops the message when no logger was assigned, so callers need not set one.
        /// </summary>
        private void log(CatChecker.Library.Log.LoggerLogType.Type t, string msg)
        {
            if (this._logger != null)
            {
                this._logger.log(t, msg);
            }
        }

        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        private CatChecker.Library.Log.ILogger _logger = null;

        public TestComputerSystemType() { }

        /**
         * Run eine Testsequenz gegen remote Host mittels WMI Query
         */
        public void run()
        {
            // Holds the text reported in the TestResult; the branches below and the catch
            // overwrite it.
            string msg = "";
            // Nothing is added to it in this test, so the TestResult carries an empty hashtable.
            Hashtable results = new Hashtable();
            LoginItem loginItem;
            ServicesLibrary.WMIService myWmiService;
            try
            {
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Starting test ...");
                // run needs testConfiguration and testSetup assigned beforehand; both are
                // dereferenced here, and the configuration again in the catch block.
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID:    " + this._testConfiguration.testID);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Category:  " + this._testConfiguration.category);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Class:     " + this._testConfiguration.testClass);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestSetup:");
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - connectRemote:   " + this._testSetup.connectRemote);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - hostName:        " + this._testSetup.hostName);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.user:  " + this._testSetup.loginItem.user);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.domain:" + this._testSetup.loginItem.domain);
                // The password is never written out; only a fixed mask is logged.
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.pass:  ********");
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID: " + this._testConfiguration.testID);

                // Test Abhängigkeit prüfen
                if (this._testConfiguration.constraintID > 0)
                {
                    if (null != this._constraintTestResult)
                    {
                        // Abgebrochen wegen Abhängigkeit
                        if (TestState.ok != this._constraintTestResult.state)
                        {
                            // Throwing routes the dependency failure through the catch, which
                            // copies the dependency's message into msg and sets the state to
                            // error.
                            throw new Exception(this._constraintTestResult.message);
                        }
                    }
                }

                loginItem = _testSetup.loginItem;

                myWmiService = new CatChecker.ServicesLibrary.WMIService(_testSetup.hostName);

                // Credentials go to the service only when a user name is present; otherwise the
                // service gets no loginItem from this test.
                if (false == String.IsNullOrEmpty(loginItem.user))
                {
                    myWmiService.loginItem = loginItem;
                }

                // connectLocal is the inverse of testSetup.connectRemote.
                if (true == _testSetup.connectRemote)
                {
                    myWmiService.connectLocal = false;
                }
                else
                {
                    myWmiService.connectLocal = true;
                }

                myWmiService.connect();

                string soll = "Error";
                // WMI is queried only after a successful connect; otherwise the service's
                // connectionError text becomes the message.
                if (true == myWmiService.isConnected)
                {
                    soll = myWmiService.getComputerSystemType();
                    // Takes the seventh character (index 6) of the lower-cased host name, so
                    // "abcdefc01" gives "c"; a host name shorter than seven characters makes
                    // Substring throw, which ends in the catch as an error.
                    String istHostname = _testSetup.hostName.ToLower().Substring(6, 1);
                    // The letter and the WMI value must agree, ignoring case: "c" with "Desktop"
                    // is ok, and "l" with "Mobile" is ok; & evaluates both comparisons every time.
                    if (istHostname.Equals("c") & soll.ToLower().Equals("desktop"))
                    {
                        msg = "Desktop";
                        _state = TestState.ok;
                    }
                    else if (istHostname.Equals("l") & soll.ToLower().Equals("mobile"))
                    {
                        msg = "Laptop";
                        _state = TestState.ok;
                    }
                    else if (soll.ToLower().Contains("wert nicht"))
                    {
                        msg = "PCSystemType aus WMI nicht ermittelbar.";
                        _state = TestState.warn;
                    }
                    else
                    {
                        // Any other pair, for example the letter "c" with the WMI value "Mobile",
                        // counts as a mismatch.
                        msg = "Typ des Hostnamens und der Eigenschaft PCSystemType aus WMI stimmen nicht überein";
                        _state = TestState.error;
                    }
                }
                else
                {
                    msg = myWmiService.connectionError;
                    _state = TestState.error;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                this.log(CatChecker.Library.Log.LoggerLogType.Type.ERROR, "#" + this._testConfiguration.category + "." + this._testConfiguration.testClass + " " + ex.ToString());
                this._state = TestState.error;
            }
            finally
            {
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Test beendet...");
                // Built in finally so that exceptions, dependency aborts and normal outcomes all
                // produce a result with this test's id and the state and message set above.
                _testResult = new TestResult(this._id, this._state, msg, results, TestResultDataType.hashTable);
                if (null != _testResult)
                {
                    // Listeners receive the same object that testResult returns afterwards.
                    this.testDone(this, this._testResult);
                }
            }
        }

        /// <summary>
        /// Holds the outcome of the last run; read it after testDone has fired.
        /// </summary>
        public TestState state
        {
            get { return this._state; }
        }

        public event testDoneEventHandler testDone;

        private TestResult _testResult;
        /// <summary>
        /// Null until run has finished once.
        /// </summary>
        public TestResult testResult
        {
            get { return this._testResult; }
        }

        private TestSetup _testSetup;
        /// <summary>
        /// Write-only; it must be assigned before run, which reads hostName, connectRemote and
        /// loginItem from it.
        /// </summary>
        public TestSetup testSetup
        {
            set { this._testSetup = value; }
        }


    }
}
