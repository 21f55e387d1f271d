using System.Net.Sockets;

namespace CatChecker.TestLibrary
{
	public class TestTierServerProtocol {
		// Sync response codes
		public const string		TCP_HELLO				= "EHLO";			
		public const string		TCP_ACK					= "ACK";			
		public const string		TCP_NAK					= "NAK";
		public const string		TCP_TESTTIERSERVER_ERROR= "ERROR1";	
		public const string		TCP_TESTPROZESS_ERROR	= "ERROR2";
		public const string		TCP_TESTPROZESS_TESTERROR= "ERROR3";
        public const string TCP_TESTPROZESS_RESULT = "TPRES";

        public enum protocolCommands
        {
			TCP_TESTPROZESS_REQUESTSETUP=0,			// TestProzess fragt bei CAT_Checker Parameter fuer Connect ab
			TCP_TESTPROZESS_REQUESTTESTCONFIGURATION=1,// TestProzess fragt bei CAT_Checker Testkonfiguration ab
			TCP_TESTPROZESS_REQUESTTESTRESULT=2,        // TestProzess fragt bei CAT_Checker Ergebnisstatus ab
			TCP_TESTPROZESS_RESULT=3,				// TestProzess sendet Ergebnisse an CAT_Checker
			TCP_TESTPROZESS_PACKETSIZEFORNEXTPACKET=4,// TestProzess sendet Packetgroesse fuer das naechste Paket
			TCP_TESTPROZESS_BYE=5,					// TestProzess verabschiedet sich
			TCP_TESTPROZESS_ERROR=6,				// TestProzess meldet intern auftretenden Fehler an CAT_Checker
			TCP_TESTPROZESS_TESTERROR=7,			// TestProzess meldet bei einem Test auftretenden Fehler an CAT_Checker

			TCP_TESTTIERSERVER_SETUP=8,				// CAT_Checker sendet Parameter fuer Connect
			TCP_TESTTIERSERVER_TESTCONFIGURATION=9,	// CAT_Checker sendet Testkonfiguration
			TCP_TESTTIERSERVER_TESTRESULT=10,       // CAT_Checker sendet Ergebnisstatus
            TCP_TESTTIERSERVER_RESULTRECIEVED = 11,	// CAT_Checker bestaeigt das Testergebnis erhalten zu haben
			TCP_TESTTIERSERVER_PACKETSIZEFORNEXTPACKET=12,// CAT_Checker sendet Packetgroesse fuer das naechste Paket
			TCP_TESTTIERSERVER_ERROR=13,			// CAT_Checker meldet intern auftretenden Fehler an TestProzess
			TCP_TESTTIERSERVER_ERROR_RECIEVED=14,	// CAT_Checker bestaeigt den, vom Testprozess gemdelten Fehler erhalten zu haben
			TCP_TESTTIERSERVER_BYE=15,				// CAT_Checker sendet verabschiedet sich
		}
	}
}
