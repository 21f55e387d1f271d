/*
 * Checks over WMI whether a service, whose name comes from configuration, exists on the host and
 * is running. It then adjusts that verdict using the message of the dependency result. run
 * performs the dependency check, configures and connects a WMIService from testSetup, and queries
 * the service by name. The started check sets ok or warn. After that the dependency's message can
 * downgrade the state to warn or error and appends notes to the message. The finally block always
 * builds the TestResult and raises testDone.
 */
using System;
using System.Collections;
using CatChecker.Library;
using CatChecker.ServicesLibrary;
using TestState = CatChecker.Library.StateViewer.state;

namespace CatChecker.TestLibrary.wmi
{
    /// <summary>
    /// Dieser ISTest/Check ist dafür zuständig zu prüfen, ob der eScriptService auf dem remote Host tatsächlich vorhanden und gestartet ist.
    /// </summary>
    public class TestEscriptService : ITest
    {
        public const string ESCRIPT_SERVICE_DATA = "eScriptServiceData";
        public const string HOST_TYPE = "hostType";
        
        /// <summary>
        /// Holds testID from the configuration assigned through testConfiguration.
        /// </summary>
        private int _id;
        /// <summary>
        /// Last outcome of run; the dependency check further down can overwrite it.
        /// </summary>
        private TestState _state;

        public int id
        {
            get { return this._id; }
        }
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                // The id follows the configuration, so both are set in one step.
                _testConfiguration = value;
                _id = value.testID;
            }
        }
        public TestResult constraintTestResult
        {
            set
            {
                // Used twice by run: first as a gate when constraintID is positive, then for its
                // message text.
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

        private void log(CatChecker.Library.Log.LoggerLogType.Type t, string msg)
        {
            // Skips logging when no logger is set.
            if (this._logger != null)
            {
                this._logger.log(t, msg);
            }
        }

        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;
        private CatChecker.Library.Log.ILogger _logger = null;
        
        public TestEscriptService() { }

        /**
         * Run eine Testsequenz gegen remote Host mittels WMI Query
         */
        public void run()
        {
            string msg = "";
            // Nothing is added to it, so the result carries an empty hashtable.
            Hashtable results = new Hashtable();
            LoginItem loginItem;
            ServicesLibrary.WMIService myWmiService;
            try
            {
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Starting test ...");
                // testConfiguration and testSetup must be set before run; they are dereferenced
                // from here on.
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID:    " + this._testConfiguration.testID);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Category:  " + this._testConfiguration.category);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Class:     " + this._testConfiguration.testClass);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestSetup:");
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - connectRemote:   " + this._testSetup.connectRemote);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - hostName:        " + this._testSetup.hostName);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.user:  " + this._testSetup.loginItem.user);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.domain:" + this._testSetup.loginItem.domain);
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.pass:  ********");
                this.log(CatChecker.Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID: " + this._testConfiguration.testID);    

                // Test Abhängigkeit prüfen
                if (this._testConfiguration.constraintID > 0)
                {
                    if (null != this._constraintTestResult)
                    {
                        if (TestState.ok != this._constraintTestResult.state)
                        {
                            // A failed dependency yields this fixed text rather than the
                            // dependency's own message.
                            throw new Exception("Test N/A (Nicht in BZ Gruppe)");
                        }
                    }
                }

                loginItem = _testSetup.loginItem;

                myWmiService = new CatChecker.ServicesLibrary.WMIService(_testSetup.hostName);

                // Credentials are handed over only when a user name is present.
                if (false == String.IsNullOrEmpty(loginItem.user))
                {
                    myWmiService.loginItem = loginItem;
                }

                // A remote setup means a non-local connection, and vice versa.
                if (true == _testSetup.connectRemote)
                {
                    myWmiService.connectLocal = false;
                }
                else
                {
                    myWmiService.connectLocal = true;
                }

                // Must happen before isConnected is checked.
                myWmiService.connect();

                if (true == myWmiService.isConnected)
                {
                    // Opens the named configuration section; the service name is read from its
                    // "eScriptServiceName" item.
                    var xmlParser = new XMLConfParser("besprechungszimmer", true);

                    Hashtable myService = myWmiService.getService(xmlParser.getItemById("eScriptServiceName"));

                    // An empty hashtable from getService means the service does not exist on the
                    // host, which is reported as an error.
                    if (myService.Count > 0)
                    {
                        // The message is built up step by step by the checks below.
                        var serviceState = "Dienst verfügbar ";

                        // Started means a positive ProcessId and a Started value that parses as
                        // true. & parses both every time, so a non-numeric ProcessId or a
                        // non-boolean Started throws into the catch. For example, ProcessId "0"
                        // with Started "True" gives warn and "nicht gestartet".
                        if (int.Parse(myService["ProcessId"].ToString()) > 0 & Boolean.Parse(myService["Started"].ToString()))
                        {
                            serviceState += " und gestartet";
                            _state = TestState.ok;
                        }
                        else
                        {
                            _state = TestState.warn;
                            serviceState += " und nicht gestartet";
                        }

                        // This block can override the state from the start check. When
                        // constraintID is positive, only an ok dependency reaches this point,
                        // because a non-ok one threw earlier.
                        if (null != _constraintTestResult)
                        {
                            // These texts match messages that TestComputerSystemType writes:
                            // "PCSystemType aus WMI nicht ermittelbar." with warn and "Desktop"
                            // with ok.
                            if (_constraintTestResult.message.ToLower().Contains("nicht ermittelbar"))
                            {
                                _state = TestState.warn;
                                serviceState += "; Systemtyp nicht ermittelbar";
                            }
                            else if (false == _constraintTestResult.message.ToLower().Equals("desktop"))
                            {
                                _state = TestState.error;
                                serviceState += "; Dienst auf Laptop <Fehler>";
                            }
                        }

                        // For example, a started service with a dependency message of "Laptop"
                        // gives the availability, start and laptop notes in one message, with
                        // state error.
                        msg = serviceState;
                    }
                    else
                    {
                        msg = "eScript Dienst nicht gefunden";
                        // A missing service is an error whatever the dependency says.
                        _state = TestState.error;
                    }
                }
                else
                {
                    // The connection failure text from the service is reported unchanged.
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
                // Built in finally, so every outcome, including exceptions, produces a result
                // carrying this test's id.
                _testResult = new TestResult(this._id, this._state, msg, results, TestResultDataType.hashTable);
                if (null != _testResult)
                {
                    // Subscribers are called synchronously with the stored result.
                    this.testDone(this, this._testResult);
                }
            }
        }

        public TestState state
        {
            get { return this._state; }
        }

        public event testDoneEventHandler testDone;

        private TestResult _testResult;
        /// <summary>
        /// Null until run has completed once.
        /// </summary>
        public TestResult testResult
        {
            get { return this._testResult; }
        }

        private TestSetup _testSetup;
        /// <summary>
        /// Write-only; run reads host name, connection mode and login item from it.
        /// </summary>
        public TestSetup testSetup
        {
            set { this._testSetup = value; }
        }


    }
}
