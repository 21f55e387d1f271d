/*
 * Reads the password-last-set value that Active Directory holds for the tested host's account and
 * reports it as the test message. It follows the same lifecycle as the other tests: properties are
 * set, testDone is subscribed, run is called, and the finally block always builds the result and
 * raises the event. An unmet prerequisite, a failed query, an empty answer or any exception yields
 * a warning; a found entry yields ok.
 */
using System;
using System.Collections;
using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.Library.StateViewer;
using CatChecker.ServicesLibrary;

namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestPWLastSet : ITest
    {
        private int _id;
        private state _state;
        private TestTierConfigurationEntry _testConfiguration = null;
        /// <summary>
        /// Only checked when constraintID is above zero; null means the test runs regardless.
        /// </summary>
        private TestResult _constraintTestResult = null;
        private TestResult _testResult;
        private TestSetup _testSetup;
        private ILogger _logger = null;

        public TestPWLastSet()
        {
        }

        private void log(LoggerLogType.Type t, string msg)
        {
            if (_logger != null)
                _logger.log(t, msg);
        }

        public void run()
        {
            // Passed as the result's hashtable payload but left empty; the date is delivered in
            // the message.
            Hashtable ht = new Hashtable();
            string message = "";
            try
            {
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Starting test ...");
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Category:  " + _testConfiguration.category);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# TestSetup:");
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# - loginItem.pass:  ********");
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# TestID: " + _testConfiguration.testID);
                if (_testConfiguration.constraintID > 0)
                {
                    if (_constraintTestResult != null)
                    {
                        // Throwing here routes the prerequisite's own message through the catch
                        // block as a warning.
                        if (_constraintTestResult.state != state.ok)
                            throw new Exception(_constraintTestResult.message);
                    }
                }

                ADService ad = new ADService();
                // Unlike the OU test this asks ADService.getUserState, keyed by the same host
                // name.
                Hashtable htAdQuery = ad.getUserState(_testSetup.hostName);
                if (ad.lastQueryOK)
                {
                    if (htAdQuery.Count > 0)
                    {
                        // The unboxing cast requires the entry to be a boxed Int64; a missing key
                        // or another type throws and is reported as a warning. The ToString text
                        // of the converted value becomes the message.
                        message = Functions.getDateTimeFromLargeInteger((Int64)htAdQuery["pwdlastset"]).ToString();
                        _state = state.ok;
                    }
                    else
                    {
                        message = "System nicht im ActiveDirectory gefunden";
                        _state = state.warn;
                    }
                }
                else
                {
                    // The status text is passed through as it is, without the prefix the OU test
                    // adds.
                    message = ad.lastQueryStatus;
                    _state = state.warn;
                }

            }
            catch (Exception ex)
            {
                message = ex.Message;
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = state.warn;
            }
            finally
            {
                log(LoggerLogType.Type.INFO, "#" + GetType().Name + "# Test beendet...");
                // Built on every path, so a failing run still notifies subscribers with state
                // warn.
                _testResult = new TestResult(_id, _state, message, ht, TestResultDataType.hashTable);
                if (_testResult != null)
                    testDone(this, _testResult);
            }
        }

        public int id
        {
            get { return _id; }

        }

        public state state
        {
            get { return _state; }
        }

        public TestTierConfigurationEntry testConfiguration
        {
            // Sets _id too; id stays 0 until this is called.
            set { _testConfiguration = value; _id = value.testID; }
        }

        public event testDoneEventHandler testDone;

        public TestResult testResult
        {
            get { return _testResult; }
        }

        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }

        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }

        public ILogger logger
        {
            set { _logger = value; }
        }
    }
}
