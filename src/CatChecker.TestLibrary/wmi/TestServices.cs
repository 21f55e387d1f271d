/*
 * Checks the Windows services of one host over WMI against expected-state entries chosen by the
 * host's client version. It returns the annotated services table in a Hashtable under
 * SERVICES_DATA. run logs the setup, fails early on a configured prerequisite that did not pass,
 * connects through WMIService and optionally impersonates. It then reads the services and loads
 * expected start mode and start status entries from a version-specific XML configuration. Each
 * detected service matching a constraint id gets its StartMode or Started value annotated in place
 * and a Status of OK or NOK. Any NOK makes the whole result an error, which the finally block
 * reports through testDone.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using CatChecker.Library;
using CatChecker.Library.Log;

using CatChecker.ServicesLibrary;

namespace CatChecker.TestLibrary.wmi
{
    public class TestServices : ITest
    {
        #region Interface-Properties
        private int _id;
        /// <summary>
        /// Set from testID in the testConfiguration setter, so it is 0 until a configuration is
        /// assigned.
        /// </summary>
        public int id
        {
            get { return _id; }
        }

        private TestTierConfigurationEntry _testConfiguration = null;
        private TestResult _constraintTestResult = null;

        /// <summary>
        /// Left as ok or error by run; the state property reads it.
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
        /// Messages are dropped when no logger is assigned.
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

        /// <summary>
        /// Key of the services DataTable in the Hashtable output. It is filled on success and on
        /// connection failure, but is absent when run ends in the catch block.
        /// </summary>
        public const string SERVICES_DATA = "servicesData";

        public TestServices() : base()
        {

        }

        public void run()
        {
            Hashtable output = new Hashtable();
            string message = "";

            try
            {
                // testConfiguration and testSetup with its loginItem must be assigned before run,
                // because these lines read them. The password is logged only as a mask.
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

                // A supplied prerequisite result that is not ok is thrown here, so the catch block
                // reports its message as an error. The gate applies only when the configuration
                // has a constraintID above 0.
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

                List<Hashtable> services = new List<Hashtable>();

                if (wmiService.isConnected)
                {
                    // Connect
                    ImpersonationService impersonationService = new ImpersonationService();
                    // Impersonation is requested only for remote runs with both a user and a
                    // password, after the WMI connect and before the services are read.
                    if (_testSetup.connectRemote == true &&
                        !string.IsNullOrEmpty(_testSetup.loginItem.user) &&
                        !string.IsNullOrEmpty(_testSetup.loginItem.pass))
                    {
                        impersonationService.loginItem = _testSetup.loginItem;
                        impersonationService.impersonateToLoginItem();
                    }

                    // Test
                    services = wmiService.getServicesSet();

                    // Get Constraints
                    string clientVersionString = ACClientVersionService.getVersion(_testSetup.hostName);

                    // Stays empty unless a version string was found, the prerequisite result is
                    // absent or ok, the version is known and the XML configuration parsed. With no
                    // entries nothing is compared, no Status is set and the state ends ok.
                    List<Hashtable> nonValueConstraintItemList = new List<Hashtable>();
                    if (clientVersionString != null)
                    {
                        // Checked separately from the earlier gate. With constraintID 0, a
                        // supplied failed prerequisite does not abort the run, but it still skips
                        // the comparison.
                        if((_constraintTestResult == null || _constraintTestResult.state == StateViewer.state.ok) && !String.IsNullOrEmpty(clientVersionString))
                        {
                            // Check clientversion via conf file
                            if (ACClientVersionService.isClientVersionKnown(clientVersionString))
                            {
                                // The configuration name is built from the version string, so a
                                // version v selects "services_v".
                                XMLConfParser xmlParse = new XMLConfParser("services_" + clientVersionString, false);
                                if (xmlParse.initialized)
                                {
                                    nonValueConstraintItemList = xmlParse.getNonvalueItemList();
                                }
                            }
                        }
                    }

                    // Logic
                    bool fFlagShouldBeState = false;
                    // Every constraint entry is compared against every detected service. A service
                    // listed twice gets a second annotation and the later entry's verdict as its
                    // Status, while the failure flag, once set, stays set.
                    foreach (Hashtable constraintServices in nonValueConstraintItemList)
                    {
                        foreach (Hashtable detectedServices in services)
                        {
                            // Matching needs the constraint id to equal the lowercased service
                            // name exactly, so ids in the configuration must be lowercase.
                            // Services without a matching entry keep no Status value.
                            if (constraintServices["id"].Equals(detectedServices["Name"].ToString().ToLower()))
                            {
                                // Both sides are lowercased, so detected "Auto" matches expected
                                // "auto". The branches below read "*" and "!" in the expected
                                // values.
                                string sDetectedStartmode = detectedServices["StartMode"].ToString().ToLower();
                                string sDetectedStarted = detectedServices["Started"].ToString().ToLower();

                                string sConstraintStartmode = constraintServices["startmode"].ToString().ToLower();
                                string sConstraintStartedStatus = constraintServices["startstatus"].ToString().ToLower();

                                bool isStatus = true;
                                // When the start mode contains "*" and the status is negated, only
                                // the status is checked. Example: startstatus "!false" with
                                // detected Started False fails and gets the NICHT note; a detected
                                // True passes untouched.
                                if (sConstraintStartmode.Contains("*") && sConstraintStartedStatus.Contains("!"))
                                {
                                    string s = constraintServices["startstatus"].ToString().ToLower().Replace("!", "");
                                    if (s.Equals(sDetectedStarted))
                                    {
                                        detectedServices["Started"] = detectedServices["Started"] + " (SOLL: NICHT " + detectedServices["Started"] + ")";
                                        isStatus = false;
                                    }
                                }
                                else if (sConstraintStartmode.Contains("!") || sConstraintStartedStatus.Contains("!"))
                                {
                                    // At least one side is negated here. Each negated side fails
                                    // only if the detected value equals it without the "!", and a
                                    // side without "!" is not compared at all. Example: startmode
                                    // "!disabled" and startstatus "true" against detected Disabled
                                    // and False fail on start mode only. The status mismatch is
                                    // ignored.
                                    if (sConstraintStartmode.Contains("!") && sDetectedStartmode.Equals(sConstraintStartmode.Replace("!", "")))
                                    {
                                        detectedServices["StartMode"] = detectedServices["StartMode"] + " (SOLL: NICHT" + detectedServices["StartMode"] + ")";
                                        isStatus = false;
                                    }
                                    if (sConstraintStartedStatus.Contains("!") && sDetectedStarted.Equals(sConstraintStartedStatus.Replace("!", "")))
                                    {
                                        detectedServices["Started"] = detectedServices["Started"] + " (SOLL: NICHT" + detectedServices["Started"] + ")";
                                        isStatus = false;
                                    }
                                }
                                else
                                {
                                    // Plain comparison: each differing side is annotated with its
                                    // expected value, but fails only when the raw constraint is
                                    // not exactly "*". Example: expected startmode "*" with
                                    // detected "Auto" becomes "Auto (SOLL: *)" yet stays OK;
                                    // expected "auto" with detected "Manual" fails.
                                    if (!sConstraintStartedStatus.Equals(sDetectedStarted) || !sConstraintStartmode.Equals(sDetectedStartmode))
                                    {
                                        if (!sConstraintStartedStatus.Equals(sDetectedStarted))
                                        {
                                            detectedServices["Started"] = detectedServices["Started"] + " (SOLL: " + sConstraintStartedStatus + ")";
                                            if (constraintServices["startstatus"].ToString() != "*")
                                            {
                                                isStatus = false;
                                            }
                                        }
                                        if (!sConstraintStartmode.Equals(sDetectedStartmode))
                                        {
                                            detectedServices["StartMode"] = detectedServices["StartMode"] + " (SOLL: " + sConstraintStartmode + ")";
                                            if (constraintServices["startmode"].ToString() != "*")
                                            {
                                                isStatus = false;
                                            }
                                        }
                                    }
                                }
                                // The verdict is written into the detected entry itself, which is
                                // what the table rows below read.
                                if (isStatus)
                                {
                                    detectedServices["Status"] = "OK";
                                }
                                else
                                {
                                    if (!fFlagShouldBeState)
                                    {
                                        // One failing service is enough to turn the whole test
                                        // into an error.
                                        fFlagShouldBeState = true;
                                    }
                                    detectedServices["Status"] = "NOK";
                                }

                            }
                        }
                    }

                    CatCheckerDataSet.ServicesDataTable t = new CatCheckerDataSet.ServicesDataTable();

                    foreach (Hashtable os in services)
                    {
                        // Positional values must follow the ServicesDataTable column order.
                        // Annotated StartMode and Started values and a missing Status come through
                        // as they stand in the Hashtable.
                        t.Rows.Add(os["Name"], os["Description"], os["PathName"], os["ServiceType"], os["StartMode"], os["Started"], os["Status"]);
                    }

                    message = "WMI Verbindung <ok>";
                    output.Add(SERVICES_DATA, t);

                    // With no failing service the state is ok and the message stays "WMI
                    // Verbindung <ok>". Otherwise the mismatch note is appended and the state is
                    // error.
                    if (!fFlagShouldBeState)
                    {
                        _state = StateViewer.state.ok;
                    }
                    else
                    {
                        message += " / Dienstestatus stimmt nicht mit der Konfiguration überein!";
                        _state = StateViewer.state.error;
                    }
                }
                else
                {
                    message = wmiService.connectionError;
                    // An empty table is still stored, so consumers find the SERVICES_DATA key
                    // after a failed connection.
                    output.Add(SERVICES_DATA, new CatCheckerDataSet.ServicesDataTable());
                    _state = StateViewer.state.error;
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

                // The result data type is hashTable, matching the Hashtable output rather than a
                // bare grid. It is built in finally, so caught exceptions also report.
                _testResult = new TestResult(_id, _state, message, output, TestResultDataType.hashTable);

                if(_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }

    }
}
