/*
 * Bundles the settings for a test login: whether to connect remotely, the target host name, the
 * login item and a TCP server port. It is marked serializable, and every property is a plain
 * get/set with no validation.
 */
using System;

using CatChecker.Library;

namespace CatChecker.TestLibrary
{
    /// <summary>
    /// Klasse zur Kapselung der Anforderungen an ein Testlogin
    /// </summary>
    [Serializable]
    public class TestSetup
    {
        private bool _connectRemote;
        private string _hostName;
        private LoginItem _loginItem;
        /// <summary>
        /// Stays 0 until it is assigned.
        /// </summary>
        private int _tcpServerPort;

        public TestSetup() { }

        public bool connectRemote
        {
            get { return _connectRemote; }
            set { _connectRemote = value; }
        }
        public string hostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }
        public LoginItem loginItem
        {
            get { return _loginItem; }
            set { _loginItem = value; }
        }

        public int tcpServerPort
        {
            get { return _tcpServerPort; }
            set { _tcpServerPort = value; }
        }
    }

}
