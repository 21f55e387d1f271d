/*
 * Verifies that the name attributes of a computer's Active Directory record all agree with the
 * host name, and reports the outcome through a TestResult and the testDone event. The caller sets
 * testConfiguration and testSetup before run. run checks the prerequisite result, then fetches the
 * record's attributes via ADService. It compares cn, name, sAMAccountName, dNSHostName and each
 * servicePrincipalName with the lower-cased host name in a fixed order, stopping at the first
 * mismatch. The verdict is carried in Message and state, not in result data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CatChecker.Library;


namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestNameDefinitions : ITest
    {
        private int _id = 0;
        public int id
        {
            get { return _id; }
        }

        private StateViewer.state _state = StateViewer.state.undefined;

        private TestTierConfigurationEntry _testConfiguration = null;
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                // The id is taken from the configuration entry, so it is 0 until that entry is
                // set.
                _id = value.testID;
            }
        }

        /// <summary>
        /// Prerequisite result; ignored unless constraintID is greater than 0.
        /// </summary>
        private TestResult _constraintTestResult = null;
        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }

        private CatChecker.Library.Log.ILogger _logger = null;
        public CatChecker.Library.Log.ILogger logger
        {
            set { _logger = value; } 
        }

        // setlog
        private void log(CatChecker.Library.Log.LoggerLogType.Type t, string msg)
        {
            // The logger may be absent; logging is then a no-op.
            if (_logger != null) _logger.log(t, msg);
        }


        // run
        public void run()
        {
            // No check writes to this table, so the result data is an empty hashtable; the outcome
            // travels in Message and _state.
            Hashtable resultHT = new Hashtable();

            string Message = "";

            try
            {
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Starting test ...");

                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category);
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass);

                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestSetup:");
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + "********");

                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                // If the prerequisite test was not ok, the exception sends control to catch,
                // giving warn with the prerequisite's message.
                if (_testConfiguration.constraintID > 0)
                {
                    if (_constraintTestResult != null)
                    {
                        if (_constraintTestResult.state != StateViewer.state.ok)
                        {
                            throw new Exception(_constraintTestResult.message);
                        }
                    }
                }

                ServicesLibrary.ADService adService = new ServicesLibrary.ADService();

                // let the client (target)
                string client = Library.Functions.getDomainlessHost(_testSetup.hostName.ToLower());

                // An empty table after a successful query means no AD record exists for the host.
                Hashtable definedNameTable = adService.getNameDefinitions(client);

                if (adService.lastQueryOK)
                {
                    if (definedNameTable.Count > 0)
                    {
                        // hostnameConfig starts true and is cleared by the first failed
                        // comparison; fehler records which attribute failed.
                        bool hostnameConfig = true;
                        string fehler = "";

                        // The checks run in order and only the first mismatch is reported. cn and
                        // name must equal the client exactly after lower-casing. sAMAccountName
                        // has its last character dropped, so "pc01$" becomes "pc01", before
                        // comparison. dNSHostName only has to contain the client, so a fully
                        // qualified name passes. A missing attribute makes ToString throw, which
                        // ends the test as warn.
                        if (!definedNameTable["cn"].ToString().ToLower().Equals(client)) { hostnameConfig = false; fehler = "Fehler bei \"cn\""; }
                        else if (!definedNameTable["name"].ToString().ToLower().Equals(client)) { hostnameConfig = false; fehler = "Fehler bei \"name\""; }
                        else if (!(definedNameTable["samaccountname"].ToString().ToLower().Substring(0, definedNameTable["samaccountname"].ToString().Length - 1).Equals(client))) { hostnameConfig = false; fehler = "Fehler bei \"sAMAccountName\""; }
                        else if (!(definedNameTable["dnshostname"].ToString().ToLower().Contains(client))) { hostnameConfig = false; fehler = "Fehler bei \"dNSHostName\""; }
                        else
                        {
                            // A missing attribute yields null, so the following Count throws and
                            // the test ends in catch as warn.
                            List<string> servicePrincipalNameList = (List<string>)definedNameTable["serviceprincipalname"];
                            // An empty list passes: no service principal name can contradict the
                            // host name.
                            if (servicePrincipalNameList.Count > 0)
                            {
                                // Each entry must contain the client name case-insensitively; the
                                // loop stops at the first one that does not.
                                foreach (string obj in servicePrincipalNameList)
                                {
                                    if (!(obj.ToLower().Contains(client)))
                                    {
                                        hostnameConfig = false;
                                        fehler = "Fehler bei \"servicePrincipalName\"";
                                        break;
                                    }
                                }
                            }
                        }

                        // Only a record that passed every comparison in the chain is reported as
                        // consistent.
                        if (hostnameConfig)
                        {
                            Message = "Eingetragene Hostnamen konsistent";
                            _state = StateViewer.state.ok;
                        }
                        else
                        {
                            Message = "Eingetragene Hostnamen inkonsistent: " + fehler;
                            _state = StateViewer.state.warn;
                        }
                    }
                    else
                    {
                        // The record was not found: this is reported as warn rather than as an
                        // error.
                        Message = "System nicht im ActiveDirectory gefunden";
                        _state = StateViewer.state.warn;
                    }
                }
                else
                {
                    Message = adService.lastQueryStatus;
                    _state = StateViewer.state.warn;
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                log(CatChecker.Library.Log.LoggerLogType.Type.FATAL, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = StateViewer.state.warn;
            }
            finally
            {
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // Runs on every path that reaches catch or a normal end, so testDone always
                // receives a result, with the empty resultHT as its data.
                _testResult = new TestResult(_id, _state, Message, resultHT, TestResultDataType.hashTable);
                if (_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }

        public StateViewer.state state
        {
            get { return _state; }
        }

        // event
        public event testDoneEventHandler testDone;

        private TestResult _testResult = null;
        public TestResult testResult
        {
            get { return _testResult; }
        }

        /// <summary>
        /// Required before run; the host name and logged login details come from it.
        /// </summary>
        private TestSetup _testSetup = null;
        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }

    }
}
