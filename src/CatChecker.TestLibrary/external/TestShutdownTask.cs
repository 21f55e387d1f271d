/*
 * Checks through the Task Scheduler API whether a task whose name contains a configured shutdown
 * task name exists on the configured host. After the setup logging and constraint check, run
 * connects to the host, with the login item's credentials when a user name is given. It then reads
 * the root task folder and scans its tasks for a case-insensitive substring match against the
 * shutdownTaskName item of an XMLConfParser configuration. The message names the matched task or
 * reports that none was found, and resultData is never filled. The finally block builds the
 * TestResult and raises testDone.
 */
using System;
using System.Linq;
using System.Collections;
using TaskScheduler;
using CatChecker.Library;
// ############ LOGGER ##################
using CatChecker.Library.Log;

// ########### LOGGER
namespace CatChecker.TestLibrary.external {
    ///<summary>
    /// Testet, ob der Shutdown-Task angelegt ist.
    ///
    /// </summary>
    public class TestShutdownTask:ITest {

        public const String RESOLVED_HOSTNAME = "resolvedHostname";
        public const String RESOLVED_ADDRESS = "resolvedAddress";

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

        public TestShutdownTask() {

        }

//	---------------------------------------
	public void run() {
	    string response = "";
	    Hashtable resultData = new Hashtable();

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

		// A positive constraintID with a supplied constraint result that is not ok aborts the
		// check with that result's message; with no constraint result the check is skipped.
		if (this._testConfiguration.constraintID > 0) {
    		    if (this._constraintTestResult != null) {
            		if (this._constraintTestResult.state != StateViewer.state.ok) {
                	    throw new Exception(this._constraintTestResult.message);
                	}
    		    }
    		}

                TaskScheduler.TaskScheduler taskScheduler = new TaskScheduler.TaskScheduler();

		// A non-empty user selects the Connect call with user, domain and password; otherwise only
		// the host name is passed and the connection uses the identity of the running process.
		if (!String.IsNullOrEmpty(this._testSetup.loginItem.user)) {

            	    LoginItem l = this._testSetup.loginItem;

	            taskScheduler.Connect(
	                            this._testSetup.hostName,
	                            l.user,
        	                    l.domain,
                	            l.pass);
    		}
    		else {
	            taskScheduler.Connect(
	                            this._testSetup.hostName);
		}

		// Only the root folder is searched; tasks in subfolders are not considered.
		ITaskFolder taskFolder = taskScheduler.GetFolder(@"\");

		// A null folder is reported as an access failure instead of being thrown.
		if (taskFolder != null) {
	            IRegisteredTaskCollection collection = taskFolder.GetTasks(1);

	            bool found = false;
	            string taskFound = "";

	            // The configuration is created once per run, but the task name item is read again
	            // for every task inside the loop.
	            XMLConfParser config = new XMLConfParser("besprechungszimmer", true);

        	    // The collection is indexed from 1 through Count inclusive, as the task collection
        	    // is one-based. The loop does not stop at a match, so taskFound holds the last
        	    // matching task. With the name "shutdown" and tasks "Nightly-Shutdown" then
        	    // "ShutdownPC", the message names ShutdownPC. An empty configured name is
        	    // contained in every task name, so any task then matches.
        	    for(int i = 1; i <= collection.Count;i++) {
	                if (collection[i].Name.ToLower().Contains(config.getItemById("shutdownTaskName").ToLower().Trim())) {
	    			taskFound = collection[i].Name;
	    			found = true;
	    		}
	            }

	            if (found) {
		        response = "Task: " + taskFound + " vorhanden";
	                this._state = StateViewer.state.ok;
	            }
	            else {
		        response = "Shutdown Task NICHT vorhanden";
	                this._state = StateViewer.state.error;
	            }
		}
		else {
		    response = "Zugriff nicht möglich";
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
