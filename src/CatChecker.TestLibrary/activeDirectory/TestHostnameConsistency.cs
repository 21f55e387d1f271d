/*
 * Runs a set of consistency checks between a host name and its Active Directory record, and
 * reports the outcome through a TestResult and the testDone event. The caller sets
 * testConfiguration and testSetup before calling run; logger and constraintTestResult are
 * optional. run first checks the constraint result, then queries ADService for the host's name
 * attributes. It compares the location code in the distinguished name with the host name, searches
 * by the numeric host ID, and compares the host-type character. Each check's message and state go
 * into a hashtable that becomes the result data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CatChecker.Library;

namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestHostnameConsistency : ITest
    {
        /// <summary>
        /// Copied from testConfiguration.testID when the configuration is assigned, so id stays 0
        /// until then.
        /// </summary>
        private int _id = 0;
        public int id
        {
            get { return _id; }
        }

        /// <summary>
        /// Stays undefined until run sets ok or warn; run sets one of them on every path that
        /// reaches its catch or a normal end.
        /// </summary>
        private StateViewer.state _state = StateViewer.state.undefined;

        private TestTierConfigurationEntry _testConfiguration = null;
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                // The setter also updates _id, so id and the configuration stay in step whenever a
                // new entry is assigned.
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        /// <summary>
        /// The result of the test this one depends on. run only looks at it when the
        /// configuration's constraintID is greater than 0.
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
            // The logger is optional: with none set, every message is dropped and the test still
            // runs.
            if (_logger != null) _logger.log(t, msg);
        }


        // run
        public void run()
        {
            // Each check adds its message under a key and its state under the same key plus
            // "_state" (for example "standort" and "standort_state"). Keys must be unique per run,
            // because Hashtable.Add throws on a duplicate.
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
                // The password is never read; a fixed mask is logged in its place.
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + "********");

                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                // Gate on the prerequisite test: if a constraint result is present and not ok, the
                // throw jumps to catch. The test then ends as warn with the constraint's message
                // and no AD query is made. If no constraint result was supplied, the test simply
                // proceeds.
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

                // Attributes come back under lower-case keys such as "distinguishedname" and
                // "name". An empty table with a successful query means the host was not found. A
                // failed query uses lastQueryStatus as the message.
                Hashtable definedNameTable = adService.getNameDefinitions(client);

                if (adService.lastQueryOK)
                {
                    if (definedNameTable.Count > 0)
                    {
                        string distinguishedName = definedNameTable["distinguishedname"].ToString();
                        string[] distinguishedNameArray = distinguishedName.Split(new Char[] { ',' });
                        // Takes the third comma-separated part of the DN and keeps its characters
                        // 3–4, upper-cased. For "CN=x,OU=y,OU=BE01,DC=z", part 2 is "OU=BE01" and
                        // the result is "BE". A DN with fewer than three parts throws and ends in
                        // the catch as warn.
                        string arsStandort = distinguishedNameArray.GetValue(2).ToString().Substring(3, 2).ToUpper();

                        // Characters at index 4–5 of the host name hold the location code. For
                        // "aaaabbc0123" that is "BB", which is compared with the DN value; both
                        // sides are upper-cased, so case does not matter.
                        if (!(arsStandort.Equals(client.Substring(4, 2).ToUpper())))
                        {
                            resultHT.Add("standort", "Standort inkonsistent: Im eingegebenen Hostname '" + client.Substring(4, 2).ToUpper() + "' - im ARS '" + arsStandort + "'");
                            resultHT.Add("standort_state", StateViewer.state.warn);
                        }
                        else
                        {
                            resultHT.Add("standort", "Standort konsistent: Im eingegebenen Hostname '" + client.Substring(4, 2).ToUpper() + "' - im ARS '" + arsStandort + "'");
                            resultHT.Add("standort_state", StateViewer.state.ok);
                        }


                        Library.XMLConfParser xParser = new Library.XMLConfParser("directory", false);
                        // Everything from index 7 on is parsed as the host ID; "aaaabbc0123" gives
                        // 123. A shorter name or non-digit characters there make Substring or
                        // int.Parse throw, which ends the test as warn. The search prefix comes
                        // from the "directory" configuration.
                        List<string> wcSearchResult = adService.wildcardSearchByHostID(int.Parse(client.ToLower().Substring(7)), xParser.getItemById("wildCardSearchPrefix"));

                        // Exactly one match counts as ok; zero matches or several both count as
                        // warn.
                        if (wcSearchResult.Count > 1)
                        {
                            resultHT.Add("wcSearchHostID", "Mehr als einen Eintrag für die HostID " + client.ToLower().Substring(7) + " gefunden!");
                            resultHT.Add("wcSearchHostID_state", StateViewer.state.warn);
                        }
                        else if (wcSearchResult.Count == 1)
                        {
                            resultHT.Add("wcSearchHostID", "Nur einen Eintrag für die HostID " + client.ToLower().Substring(7) + " gefunden!");
                            resultHT.Add("wcSearchHostID_state", StateViewer.state.ok);

                        }
                        else
                        {
                            resultHT.Add("wcSearchHostID", "KEINEN Eintrag für die HostID " + client.ToLower().Substring(7) + " gefunden!");
                            resultHT.Add("wcSearchHostID_state", StateViewer.state.warn);
                        }
                        // The raw list of matches is stored alongside the verdict, so a consumer
                        // can show which entries were found.
                        resultHT.Add("wcSearchHostID_list", wcSearchResult);

                        string tmpClienttyp = "";
                        StateViewer.state tmpClienttyp_state = StateViewer.state.undefined;
                        // Index 6 holds the host-type character: "c" in "aaaabbc0123".
                        string cHostTyp = client.ToLower().Substring(6, 1);
                        // The type is compared with the AD "name" attribute only when the ID
                        // search found exactly one entry. Otherwise it cannot be tied to a single
                        // record, so it is reported as warn.
                        if (wcSearchResult.Count == 1)
                        {
                            string adHostTyp = definedNameTable["name"].ToString().ToLower().Substring(6, 1);

                            if (cHostTyp.Equals(adHostTyp))
                            {
                                tmpClienttyp = "Clienttyp (Eingabe: " + cHostTyp + ") mit Host Typ im ARS identisch (" + adHostTyp + ")";
                                tmpClienttyp_state = StateViewer.state.ok;
                            }
                            else
                            {
                                tmpClienttyp = "Clienttyp (Eingabe: " + cHostTyp + ") mit Host Typ im ARS !!NICHT!! identisch (" + adHostTyp + ")";
                                tmpClienttyp_state = StateViewer.state.warn;
                            }
                        }
                        else
                        {
                            tmpClienttyp = "Clienttyp (Eingabe: " + cHostTyp + ") nicht ermittelbar, da im ARS keine oder mehrere Einträge vorhanden!";
                            tmpClienttyp_state = StateViewer.state.warn;
                        }

                        resultHT.Add("clienttyp", tmpClienttyp);
                        resultHT.Add("clienttyp_state", tmpClienttyp_state);
                        

                        // The overall state is ok whenever the host was found, even if individual
                        // checks warned. Per-check verdicts live only in the "_state" entries of
                        // resultHT.
                        Message = client;
                        _state = StateViewer.state.ok;
                    }
                    else
                    {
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
                // Any exception, including the constraint gate's, becomes the message, is logged
                // as FATAL with category and class, and sets warn.
                Message = ex.Message;
                log(CatChecker.Library.Log.LoggerLogType.Type.FATAL, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = StateViewer.state.warn;
            }
            finally
            {
                log(CatChecker.Library.Log.LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // Runs on every path that reaches catch or a normal end, so subscribers get a
                // result even after an exception; the data passed is always resultHT, declared as
                // a hashtable.
                _testResult = new TestResult(_id, _state, Message, resultHT, TestResultDataType.hashTable);
                if (_testResult != null)
                {
                    testDone(this, _testResult);
                }
            }
        }

        /// <summary>
        /// Reflects the last run's outcome; undefined before the first run.
        /// </summary>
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
        /// Required before run: the host name and login details are read from it.
        /// </summary>
        private TestSetup _testSetup = null;
        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }

    }
}
