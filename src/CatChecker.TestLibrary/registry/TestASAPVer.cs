/*
 * Reads the ASAPVER value from the Session Manager environment key in HKEY_LOCAL_MACHINE on the
 * configured host and reports it as the test's result text. The host code sets testConfiguration,
 * testSetup, logger and optionally constraintTestResult, then calls run. run reads
 * testConfiguration and testSetup at its start, so both must be set first. run logs the setup,
 * stops early if a constraint test failed, impersonates when remote credentials are given, and
 * reads the registry. Its finally block builds the TestResult and raises testDone, whether the
 * read succeeded or an exception was caught.
 */
using System;
using System.Collections;
using CatChecker.Library;
using CatChecker.Library.StateViewer;
using CatChecker.Library.Log;
using CatChecker.ServicesLibrary;
using Microsoft.Win32;

namespace CatChecker.TestLibrary.registry
{

    public class TestASAPVer : ITest
    {
        /// <summary>
        /// Copied from the configuration's testID when testConfiguration is assigned; stays 0 until
        /// then.
        /// </summary>
        private int _id;
		/// <summary>
		/// Outcome of the last run; the state property exposes it.
		/// </summary>
		private state _state;

		private TestTierConfigurationEntry _testConfiguration = null;
		private TestResult _constraintTestResult = null;
		private ILogger _logger = null;

		public int id
		{
			get { return _id; }
		}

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
			set
			{
				this._constraintTestResult = value;
			}
		}

		public ILogger logger
		{
			set
			{
				this._logger = value;
			}
		}

		/// <summary>
		/// Does nothing when no logger was assigned, so the logger is optional.
		/// </summary>
		private void log(LoggerLogType.Type t, String msg)
		{
			if (_logger != null)
			{
				this._logger.log(t, msg);
			}
		}

		#region ITest Members
		public void run()
        {
			// Handed to TestResult as the hashTable payload; run adds no entries to it.
			Hashtable result = new Hashtable();
			string strResult = "";

			try 
			{ 
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Starting test ..." );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass );

				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestSetup:" );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain );
				// The password itself is never written: an empty one logs as empty, any other logs
				// as a fixed mask that hides its length.
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.pass:  " + (String.IsNullOrEmpty(_testSetup.loginItem.pass) ? "" : "********") );
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID );

				// The gate applies only when a constraint is configured and its result was
				// supplied. A non-ok constraint throws here, so its message becomes this test's
				// result and the state becomes error. If no constraint result was given, the test
				// runs anyway.
				if (this._testConfiguration.constraintID > 0)
				{
					if (this._constraintTestResult != null)
					{
						if (this._constraintTestResult.state != state.ok)
						{
							throw new Exception(this._constraintTestResult.message);
						}
					}
				}

				/**
				 * Check remote registry
				 */
				ImpersonationService ims = new ImpersonationService();
				// Impersonation needs connectRemote plus a non-empty user and password; otherwise
				// the registry is opened under the current identity.
				if ((_testSetup.connectRemote == true && !String.IsNullOrEmpty(_testSetup.loginItem.user)) &&
					(!String.IsNullOrEmpty(_testSetup.loginItem.pass)))
				{ 
					ims.loginItem = _testSetup.loginItem;
					ims.impersonateToLoginItem();
				}
	
				RegistryKey rHKEY_LOCAL_MACHINE = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine,_testSetup.hostName);
				if (rHKEY_LOCAL_MACHINE == null)
				{
					throw new Exception("AC-Client-Version nicht in Registry vorhanden");
				}
				else
				{
					RegistryKey rSM = rHKEY_LOCAL_MACHINE.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\");
					// A missing Environment key and a missing ASAPVER value both yield null and
					// lead to the error branch.
					object asapVer = rSM == null ? null : rSM.GetValue("ASAPVER");
					if (asapVer != null)
					{
						strResult = asapVer.ToString();
						// Any value that is present counts as ok; its content is not checked.
						_state = state.ok;
					}
					else
					{
						strResult = "Keine Daten vorhanden";
						_state = state.error;
					}
					// The subkey is closed before its base key.
					if (rSM != null)
					{
						rSM.Close();
					}
					rHKEY_LOCAL_MACHINE.Close();
				}
			}
			catch (Exception e) 
			{
				// The exception message becomes the result text, while the full exception goes to
				// the error log.
				strResult = e.Message;
				log( LoggerLogType.Type.ERROR, "#" + this._testConfiguration.category + "." + this._testConfiguration.testClass + " " + e.ToString());
				_state = state.error;
			}
			finally
			{
				log( LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Test beendet..." );

				// Built after success and after caught exceptions alike, so listeners get one
				// result per run carrying the final state and text.
				this._testResult = new TestResult(this._id, _state, strResult, result, TestResultDataType.hashTable );
				if (this._testResult != null)
				{
					testDone( this, this._testResult );
				}
			}
			
		}
        public state state
        {
            get { return this._state; }
        }

		/// <summary>
		/// Raised from the finally block of run with this test and its new result.
		/// </summary>
		public event testDoneEventHandler testDone;

		private TestResult _testResult;
		/// <summary>
		/// Null until run has reached its finally block.
		/// </summary>
		public TestResult testResult
		{
			get { return this._testResult; }
		}
        #endregion
        #region ITest Members
        /// <summary>
        /// Supplies the host name, the connectRemote flag and the login credentials that run reads.
        /// </summary>
        private TestSetup _testSetup;
        public TestSetup testSetup
        {
            set
            {
                _testSetup = value;
            }
        }
        #endregion
	}


}
