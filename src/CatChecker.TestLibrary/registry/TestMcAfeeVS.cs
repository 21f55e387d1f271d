/*
 * Checks the scanner version and signature-file age that a remote host's registry reports under
 * the plugin key, using configured limits. The runner sets configuration, setup, an optional
 * prerequisite result and a logger through write-only properties, then calls run. run collects the
 * values of matching subkeys into a key/value table and takes the Version and DatDate entries from
 * them. Version is graded against a criteria list and the DatDate age against a day threshold, and
 * both come from the same XMLConfParser instance. The finally block always publishes a TestResult
 * through testResult and the testDone event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatChecker.Library.StateViewer;
using CatChecker.ServicesLibrary;
using Microsoft.Win32;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.Log;
using System.Data;

namespace CatChecker.TestLibrary.registry
{
    public class TestMcAfeeVS : ITest
    {

        #region [ - Test - ]

        /// <summary>
        /// Id reported in the TestResult; it is only written by the testConfiguration setter and is
        /// 0 before that.
        /// </summary>
        private int _id;

        public int id
        {
            get { return _id; }
        }

        public TestTierConfigurationEntry testConfiguration
        {
            // Assigning a configuration also copies its testID; a null entry throws at this point.
            set
            {
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        public TestResult constraintTestResult
        {
            // Prerequisite result, consulted in run only when constraintID is greater than 0.
            set { _constraintTestResult = value; }
        }

        public CatChecker.Library.Log.ILogger logger
        {
            set { _logger = value; }
        }

        /// <summary>
        /// Without a logger, log calls do nothing, so tests can run unlogged.
        /// </summary>
        private void log(LoggerLogType.Type t, string msg)
        {
            if (_logger != null)
            {
                _logger.log(t, msg);
            }
        }

        /// <summary>
        /// testConfiguration and testSetup must be assigned first, because they are read before any
        /// registry access. value stays null unless values were found and DatDate was present.
        /// </summary>
        public void run()
        {
            Object value = null;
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
                // A prerequisite that is not ok throws with its message, so the catch records it
                // as this test's error; a missing prerequisite result lets the test proceed.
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
                ImpersonationService imp = new ImpersonationService();
                // The login is impersonated only for remote connections that have both a user and
                // a password; otherwise the current identity opens the registry.
                if (_testSetup.connectRemote && !string.IsNullOrEmpty(_testSetup.loginItem.user) && !string.IsNullOrEmpty(_testSetup.loginItem.pass))
                {
                    imp.loginItem = _testSetup.loginItem;
                    imp.impersonateToLoginItem();
                }

                RegistryKey remote = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, _testSetup.hostName);
                if (remote != null)
                {
                    RegistryKey remoteReg = remote.OpenSubKey("SOFTWARE\\Network Associates\\ePolicy Orchestrator\\Application Plugins\\");
                    Hashtable result = new Hashtable();
                    if (remoteReg != null)
                    {
                        foreach (string rrSubKey in remoteReg.GetSubKeyNames())
                        {
                            // The subkey name is matched case-insensitively; all matching subkeys
                            // feed one Hashtable, and a later subkey overwrites a value name
                            // already collected.
                            if (rrSubKey.ToLower().Contains("viruscan"))
                            {
                                RegistryKey rrSubReg = remoteReg.OpenSubKey(rrSubKey);
                                if (rrSubReg != null)
                                {
                                    foreach (string n in rrSubReg.GetValueNames())
                                    {
                                        // Value names containing uninstall in any letter case are
                                        // left out of both the table and the grading.
                                        if (!n.ToLower().Contains("uninstall"))
                                        {
                                            result[n] = rrSubReg.GetValue(n).ToString();
                                        }
                                    }
                                    rrSubReg.Close();
                                }
                            }
                        }
                        remoteReg.Close();
                    }
                    remote.Close();

                    KeyValueDataTable dt = new KeyValueDataTable();
                    string version = null, datdate = null;
                    
                    // Row order follows Hashtable enumeration, which is unspecified. Version and
                    // DatDate are found only by exact, case-sensitive names.
                    foreach (DictionaryEntry e in result)
                    {
                        dt.Rows.Add(e.Key, e.Value);
                        if (e.Key.Equals("Version")) version = e.Value.ToString();
                        if (e.Key.Equals("DatDate")) datdate = e.Value.ToString();
                    }

                    CatChecker.Library.XMLConfParser cp = new CatChecker.Library.XMLConfParser("mcafee", true);
                    bool versionOK = false;
                    CatChecker.Library.StateViewer.state resultState = CatChecker.Library.StateViewer.state.undefined;

                    if (!string.IsNullOrEmpty(version))
                    {
                        // The first criteria item whose Value occurs inside the version string
                        // decides, so list order matters; its State becomes the result only when
                        // the DAT age also passes.
                        List<CatChecker.conf.ConfCriteriaItem> cciVS = cp.getCriteriaList("vsVersion");
                        foreach (CatChecker.conf.ConfCriteriaItem cci in cciVS)
                        {
                            if (version.Contains(cci.Value))
                            {
                                resultState = cci.State;
                                versionOK = true;
                                break;
                            }
                        }
                    }

                    // DatDate is read as digits in yyyyMMdd positions, for example 20xx0315 gives
                    // March 15. A value shorter than eight characters or containing non-digits
                    // throws, and the catch turns that into an error. A missing DatDate becomes
                    // MinValue, but the no-data branch below handles that case.
                    DateTime datDate = datdate == null ? DateTime.MinValue : new DateTime(int.Parse(datdate.Substring(0,4)), int.Parse(datdate.Substring(4,2)), int.Parse(datdate.Substring(6,2)));

                    // The age is fractional days measured against local time now, for example 9.5
                    // after nine and a half days.
                    var datAge = (DateTime.Now - datDate).TotalDays;

                    // Both conditions are needed: values without a DatDate fall to the no-data
                    // error even when Version is present.
                    if (result.Count > 0 && datdate != null)
                    {
                        value = dt;
                        // The threshold config item must parse as a whole number, otherwise
                        // int.Parse throws and the test ends in error.
                        int maxAgeThreshold = int.Parse(cp.getItemById("datAge").ToString());
                        // The combined failure is checked first, so when both fail the message
                        // names both. With a threshold of 7, an age of 9.5 and an allowed version,
                        // the next branch reports that the file is older than 7 days (9.5 days
                        // old).
                        if (datAge > maxAgeThreshold && !versionOK)
                        {
                            message = string.Format("Antivir Version ({0}) und DAT-Datei Alter ({1:0.##} Tage) NICHT OK!",
                                version, datAge);
                            _state = CatChecker.Library.StateViewer.state.error;
                        }
                        else if (datAge > maxAgeThreshold)
                        {
                            message = string.Format("Antivir DAT-Datei ist älter als {0} ({1:0.##} Tage alt) Tage!",maxAgeThreshold, datAge);
                            _state = CatChecker.Library.StateViewer.state.error;
                        }
                        else if (!versionOK)
                        {
                            message = string.Format("Version '{0}' des Antivir ist NICHT erlaubt!", version);
                            _state = CatChecker.Library.StateViewer.state.error;
                        }
                        else
                        {
                            message = string.Format("Antivir Version ({0}) und DAT-Datei Alter ({1:0.##} Tage) OK!",
                                version, datAge);
                            // Only this branch takes the state from configuration; every failing
                            // branch forces error.
                            _state = resultState;
                        }
                    }
                    else
                    {
                        message = "Keine Daten vorhanden";
                        _state = CatChecker.Library.StateViewer.state.error;
                    }
                }
                else
                {
                    message = "Registry kann nicht geöffnet werden";
                    _state = CatChecker.Library.StateViewer.state.error;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                // The log gets the full exception text, while the result carries only its message.
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = CatChecker.Library.StateViewer.state.error;
            }
            finally
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // Because this runs in finally, a TestResult exists and listeners are notified
                // after every path, including exceptions.
                _testResult = new TestResult(_id, _state, message, value, TestResultDataType.dataGrid);
                if (testDone != null)
                {
                    testDone(this, _testResult);
                }
            }
        }

        /// <summary>
        /// Outcome of the last run, exposed through state and copied into the TestResult.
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
        /// Fired at the end of run with the object that testResult then returns.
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
