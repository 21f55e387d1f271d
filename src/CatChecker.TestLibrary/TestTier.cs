using System.Net;

namespace CatChecker.TestLibrary
{
    /// <summary>
    /// localAddress is a static field, not a const, because an IPAddress value cannot be a
    /// constant.
    /// </summary>
    public class TestTier
    {
        /// <summary>
        /// TCP-Port vom TestTierServer
        /// </summary>
        public const int serverPort = 8285;
        /// <summary>
        /// Aufrufname des TestProzess
        /// </summary>
        public const string testProcessorExe = "CAT_Checker_TestProzessor.exe";
        /// <summary>
        /// Lokale Adresse des TestProzess
        /// </summary>
        public static IPAddress localAddress = IPAddress.Parse("127.0.0.1");
    }
}
