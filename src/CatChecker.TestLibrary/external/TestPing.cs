/*
 * Pings a host with the library Ping class and reports reachability as a TestResult. The target is
 * testSetup.hostName unless a constraint test is configured. In that case run first fails when the
 * constraint result is not ok, then takes the address or host name from the constraint's
 * Hashtable, preferring the address. The IPStatus name becomes the message, and a successful ping
 * stores the reported address under RESOLVED_ADDRESS for later tests. The finally block builds the
 * result and raises testDone on every path.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using CatChecker.Library;
using CatChecker.Library.StateViewer;
using CatChecker.ServicesLibrary;
// ############ LOGGER ##################
using CatChecker.Library.Log;

// ########### LOGGER
namespace CatChecker.TestLibrary.external {
    ///<summary>
    /// Pingt einen Server.
    /// </summary>
    public class TestPing:ITest {

        /// <summary>
        /// Same string as TestDNSLookup.RESOLVED_ADDRESS, so this key matches both a DNS lookup
        /// result and an earlier ping result when read back from a constraint.
        /// </summary>
        public const String RESOLVED_ADDRESS = "resolvedAddress"; // x.x.x.x

        private int _id;

        public int id {
            get { return this._id; }
        }

        private TestTierConfigurationEntry _testConfiguration = null;

        public TestTierConfigurationEntry testConfiguration {
            set {
                this._testConfiguration = value;
                this._id = value.testID;
            }
        }

        private TestResult _constraintTestResult = null;

        public TestResult constraintTestResult {
            set { this._constraintTestResult = value; }
        }

        private ILogger _logger = null;

        public ILogger logger {
            set { this._logger = value; }
        }

        private void log(LoggerLogType.Type t, string msg) {
            if (this._logger != null) {
                this._logger.log(t, msg);
            }
        }

        private StateViewer.state _state;

        public StateViewer.state state {
            get { return this._state; }
        }

        public event testDoneEventHandler testDone;

        public TestPing() {

        }

//	---------------------------------------
	public void run() {
	    Hashtable resultData = new Hashtable();
	    string response = "";
	    // The host is read before the try block, so testSetup must be set before run; a null one
	    // throws out of run without a result or testDone event.
	    string hostname = this._testSetup.hostName;

            try {
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Starting test ...");
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID:    " + this._testConfiguration.testID);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Category:  " + this._testConfiguration.category);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Class:     " + this._testConfiguration.testClass);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestSetup:");
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - connectRemote:   " + this._testSetup.connectRemote);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - hostName:        " + this._testSetup.hostName);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.user:  " + this._testSetup.loginItem.user);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.domain:" + this._testSetup.loginItem.domain);
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + (String.IsNullOrEmpty(this._testSetup.loginItem.pass) ? "" : "********"));
            this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + this._testConfiguration.testID);

		// A constraint applies only when constraintID is positive and a constraint result was
		// supplied; a failed constraint aborts the test with the constraint's own message, which
		// becomes this test's error message through the catch block.
		if (this._testConfiguration.constraintID > 0) {
    		    if (this._constraintTestResult != null) {
            		if (this._constraintTestResult.state != StateViewer.state.ok) {
                	    throw new Exception(this._constraintTestResult.message);
                	}
    		    }
    		}

		if (this._testConfiguration.constraintID > 0) {
    		    if (this._constraintTestResult != null) {
    			if (this._constraintTestResult.resultData is Hashtable) {
    			    if (((Hashtable)this._constraintTestResult.resultData).ContainsKey(RESOLVED_ADDRESS)) {
        			if (((Hashtable)this._constraintTestResult.resultData)[RESOLVED_ADDRESS].ToString().Length > 0) {
        			    hostname = ((Hashtable)this._constraintTestResult.resultData)[RESOLVED_ADDRESS].ToString();
            			}
            		    }
        		    else if (((Hashtable)this._constraintTestResult.resultData).ContainsKey(TestDNSLookup.RESOLVED_HOSTNAME)) {
            			if (((Hashtable)this._constraintTestResult.resultData)[TestDNSLookup.RESOLVED_HOSTNAME].ToString().Length > 0) {
            			    hostname = ((Hashtable)this._constraintTestResult.resultData)[TestDNSLookup.RESOLVED_HOSTNAME].ToString();
                		}
            		    }
    			    else {
    	        		throw (new Exception("Test nicht ausgeführt. Kein(e) Hostname/IP-Adresse für Ping vorhanden."));
        		    }
    			}
    			else {
    			    throw (new Exception("Test nicht ausgeführt. Kein(e) Hostname/IP-Adresse für Ping vorhanden."));
    			}
    		    }
    		}

		CatChecker.ServicesLibrary.Ping p = new CatChecker.ServicesLibrary.Ping(hostname);

		IPStatus status = p.runPing("");

                // The enum name of the status, such as Success or TimedOut, is the message in both
                // outcomes.
                response = status.ToString();

		if (status == IPStatus.Success) {
		    // Only a successful ping adds data, so a dependent test finds resolvedAddress here
		    // only after this test passed.
		    resultData.Add (RESOLVED_ADDRESS, p.resolvedAddress);
                    this._state = StateViewer.state.ok;
		}
		else {
                    this._state = StateViewer.state.error;
		}
            }
            catch (Exception e) {
                response = e.Message;
                this.log(LoggerLogType.Type.ERROR, "#" + this._testConfiguration.category + "." + this._testConfiguration.testClass + " " + e.ToString());
                this._state = StateViewer.state.error;
            }
            finally {
                this.log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                // Built on every path, including constraint failures, so testDone fires once per
                // run that gets past reading the host name.
                this._testResult = new TestResult(this._id, this._state, response, resultData, TestResultDataType.hashTable);
                if (this._testResult != null && this.testDone != null)
                    this.testDone(this, this._testResult);
            }
	}

        private TestResult _testResult;

        public TestResult testResult {
            get { return this._testResult; }
        }

        private TestSetup _testSetup;

        public TestSetup testSetup {
            set { this._testSetup = value; }
        }
    }
}
