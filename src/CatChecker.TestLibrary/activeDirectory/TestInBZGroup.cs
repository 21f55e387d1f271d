/*
 * Checks whether a computer is a member of a configured Active Directory group and reports the
 * answer through a TestResult and the testDone event. The caller supplies testConfiguration and
 * testSetup before run; logger and constraintTestResult are optional. run checks the prerequisite
 * result first, then fetches the computer's groups from ADService. It compares each group with the
 * "bzADGroup" item of the "besprechungszimmer" configuration and stores the membership verdict as
 * the result object.
 */
using System;
using System.Collections.Generic;
using CatChecker.Library;

namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestInBZGroup : ITest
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
                // Assigning the configuration also sets id from its testID.
                _id = value.testID;
            }
        }

        /// <summary>
        /// Consulted only when constraintID is greater than 0; a non-ok state there stops the test.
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
            // Without a logger the messages are silently skipped.
            if (_logger != null) _logger.log(t, msg);
        }


        // run
        public void run()
        {
            // Carries the membership answer as a StateViewer.state: ok if in the group, warn if
            // not. It stays null when the query fails or an exception occurs.
            object resultObj = null;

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

                // A failed prerequisite is thrown so that catch turns it into a warn result
                // carrying the prerequisite's message.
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
                
                // Uses the host name exactly as given in testSetup, with no lower-casing or other
                // transformation.
                List<string> groupList = adService.getGroupsFromComputer(_testSetup.hostName);

                Library.XMLConfParser xCPBZ = new Library.XMLConfParser("besprechungszimmer", false);
                bool inBZGroup = false;
                // Each group name is compared with the configured item by exact, case-sensitive
                // string equality. The loop does not stop at the first hit, but the flag only ever
                // changes from false to true.
                foreach (string grp in groupList)
                {
                    if (grp.Equals(xCPBZ.getItemById("bzADGroup")))
                    {
                        inBZGroup = true;
                    }
                }

                // The query status is checked only after the group loop has run over whatever list
                // the service returned.
                if (adService.lastQueryOK)
                {
                    // Both branches set _state to ok. _state only says whether the lookup worked,
                    // while resultObj says whether the computer is in the group.
                    if (inBZGroup)
                    {
                        resultObj = StateViewer.state.ok;
                        _state = StateViewer.state.ok;
                    }
                    else
                    {
                        resultObj = StateViewer.state.warn;
                        _state = StateViewer.state.ok;
                    }
                }
                else
                {
                    // A failed query reports the service's status text and warn; resultObj stays
                    // null.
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
                // Always runs, so testDone fires with a result even when the test failed with an
                // exception.
                _testResult = new TestResult(_id, _state, Message, resultObj, TestResultDataType.hashTable);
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
        /// Must be set before run; its host name drives the group lookup.
        /// </summary>
        private TestSetup _testSetup = null;
        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }
    }
}
